/*
 * Builds the SQL parameters, totals expression and default sort for a stock-by-supplier report
 * derived from BaseReportAppService. GetParams reads the filter dictionary and emits one parameter
 * per filled filter, mostly as prefix patterns with a trailing %. The brand and supplier filters
 * can instead be passed as exact values, depending on a system setting or on bracketed input.
 * GetSumSqlString names the columns summed for the totals row, and checkSupplyNo is a standalone
 * lookup that reports whether a supplier row exists.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Enums;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存供应商统计
    /// </summary>
    public class RptStockQuerySupplyAppService : BaseReportAppService<RptStockQuerySupplyDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        protected override string GetSumSqlString()
        {
            // Quantities and amounts are summed under their own names so the totals row lines up
            // with the row columns.
            string sql = @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt ";

            return sql;
        }

        /// <summary>
        /// Runs a parameterised query on t_bd_supcust_info and returns true when at least one row
        /// has both the given number and flag, false when none does.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository repo = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var tabList = repo.Database.SqlQuery<t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no), new SqlParameter("@supcust_flag", supcust_flag)).ToList();
            if (tabList.Count == 0)
            {
                return false;//条件错误
            }
            return true;
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();

            // Each text filter is added only when its key is present and its trimmed value is
            // non-empty, with % appended so the value works as a LIKE prefix; for example
            // branch_no 01 becomes 01%.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            // 【商品分类】
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            // 【品牌】
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit setting, read with default 0, decides the shape of the
                // value: when it is 1 the brand code is passed without %, so it compares as an
                // exact match; any other value keeps prefix matching.
                string one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (one_level_6bit == "1")
                {
                    ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));//品牌一级代码为6位时，模糊查询改为等于
                }
                else
                {
                    ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            // 【门类代码】
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
       
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                //【供应商】可能会有两种情况，要分列处理
                //（1）供应商只有一个，那么就添加like，模糊查询
                //（2）如果供应商有多个，那么本身就是用中括号括起来的
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();

                //先判断是否括了左括号（在这里是判断字符串第一个，是否左括号开头[0xxx]），如果是，再判断右括号是否存在
                if (supcust_no.IndexOf('[') == 0
                    && supcust_no.Contains('[')
                    && supcust_no.Contains(']'))
                {
                    //去掉首尾括号后整体传参
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    // Input that starts with [ and contains ] loses the opening bracket and
                    // everything from the first ] on: [S001] gives Substring(1, 5 - 1) = S001,
                    // which is sent without %, unlike the other branch.
                    ps.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else //（1）单个并且模糊查询
                {
                    // Any other input, including text with [ but no ], is treated as a prefix: S0
                    // becomes S0%.
                    ps.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }


            // 【货号规格】
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }

            // 【商品条码】
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }


            // 【品名】
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            // 【库存数量】
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                // stock_less and stock_more must be non-empty strings that convert to a decimal;
                // they are passed untrimmed as decimal values with no %.
                ps.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                ps.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }

            return ps;
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }
    }
}
