/*
 * Supplies the stock-query report's SQL pieces to the base report service: an aggregate column
 * list for the totals row, a sort column, and SQL parameters built from the caller's filter
 * conditions. GetParams turns each present, non-blank condition into one parameter, either a LIKE
 * pattern or an exact value, so an unused filter adds no parameter at all. The brand filter reads
 * a system setting on each call, so that setting decides at query time whether the brand is
 * matched exactly or by prefix.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存查询（带辅助数量、金额、无汇总）推荐
    /// </summary>
    public partial class RptStockQueryWSNoneSubSumAppService : BaseReportAppService<RptStockQueryWSDTO>
    {
        public RptStockQueryWSNoneSubSumAppService()
        {
        }

        /// <summary>
        /// Each column is summed under its own name as alias, so the totals row comes back with the
        /// same column names as the detail rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,
                     SUM(stock_sale) AS stock_sale,SUM(stock_base) AS stock_base,SUM(nottax_amt) AS nottax_amt ,
                     SUM(stock_scheme) AS stock_scheme ";
        }

        /// <summary>
        /// Created once per service instance; GetParams queries it only when a brand filter is
        /// given.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();


        /// <summary>
        /// Keys are looked up by exact name, and text values are trimmed; a value that trims to
        /// empty is treated as absent. Most text filters get a trailing % for a prefix match, e.g.
        /// branch_no " 01 " becomes "01%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            //分公司前缀比较
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //商品编码前缀比较
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //模糊比较
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Only the item name gets % on both sides, so "bolt" becomes "%bolt%" and matches
                // anywhere in the name.
                parms.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            //型号模糊比较
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            //助记符模糊比较
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }

            //主营单位
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }


            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The setting defaults to "0" when not set. Only the exact value "1" makes the
                // brand an exact match; any other value keeps the prefix match.
                string brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            //供货单位
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and holds a ']' is read as a bracketed code. The
                // text between the leading '[' and the first ']' is used as an exact match, e.g.
                // "[S01]Supplier" gives "S01", and "[]" gives an empty string. Anything else
                // becomes a prefix match.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    parms.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }

            //库存区域前缀比较
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            //库龄小于
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                parms.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }

            //库龄大于
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                parms.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }
            // The list is empty when no condition is set.
            return parms;
        }

        /// <summary>
        /// Branch code is the sort column handed to the base report.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
