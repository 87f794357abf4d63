/*
 * Builds a stock report grouped by branch. The grouped base service receives the aggregate column
 * list, a per-column aggregate map and the single group-by field, together with the branch sort
 * and the filter parameters. GetParams turns caller conditions into SQL parameters, appending %
 * for a prefix match except where a system setting or a bracketed supplier code calls for an exact
 * value. RptStockQueryWStockDTO is the row shape, holding branch, item, class, brand and supplier
 * fields plus the quantity and amount columns that get summed. A private helper tests whether a
 * supplier code with a given flag exists in the supplier table.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockQueryWStockAppService : BaseGroupReportAppService<RptStockQueryWStockDTO>
    {
        /// <summary>
        /// Nine summed columns, each aliased to its own name. They are the same nine keys listed in
        /// GetSumDictionary, so both lists must change together when a column is added or removed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(no_dv_qty) AS no_dv_qty,
                     SUM(stock_sale) AS stock_sale,SUM(stock_base) AS stock_base,SUM(nottax_amt) AS nottax_amt ";
        }

        /// <summary>
        /// Maps each result column name to the aggregate used for it, so the grouped base service
        /// can total each column per group. A new dictionary is built on each call.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"stock_qty", new SumExpression("SUM(stock_qty)")},
                {"jcstock_qty", new SumExpression("SUM(jcstock_qty)")},
                {"large_qty", new SumExpression("SUM(large_qty)")},
                {"stock_amt", new SumExpression("SUM(stock_amt)")},
                {"jcstock_amt", new SumExpression("SUM(jcstock_amt)")},
                {"stock_sale", new SumExpression("SUM(stock_sale)")},
                {"stock_base", new SumExpression("SUM(stock_base)")},
                {"nottax_amt", new SumExpression("SUM(nottax_amt)")},
                {"no_dv_qty", new SumExpression("SUM(no_dv_qty)")},
            };
        }

        /// <summary>
        /// Only branch_no is listed, so each group is one branch.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> fieldList = new List<string>()
            {
                "branch_no"
            };
            return fieldList;
        }


        /// <summary>
        /// Read by GetParams only for the brand filter.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// 检查唯一
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns>存在:true,不存在:false</returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            //判断条件
            var repos = new EvmetorRepository();
            // Both values are bound as SqlParameters, not spliced into the SQL text. A fresh
            // repository is created for this one query.
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var list = repos.Database.SqlQuery<t_bd_supcust_info>(sql,
                                                 new SqlParameter("@supcust_no", supcust_no),
                                                 new SqlParameter("@supcust_flag", supcust_flag)).ToList();

            // Any matching row counts as present, even several rows with the same code and flag;
            // zero rows means absent.
            if (list.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// A condition counts only if its key is present and its trimmed text is not empty. Each
        /// condition that counts adds exactly one parameter, named after its key with a leading @.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            //分公司前缀比较
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: " A01 " becomes "A01%".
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
                // Both sides get %, so the name matches anywhere: "bolt" becomes "%bolt%".
                parms.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }

            //型号模糊比较
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // This filter and the next ones add only a trailing %, so the match is anchored at
                // the start of the stored value.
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
                // The setting defaults to "0". Only the exact value "1" binds the brand unchanged
                // for an exact match; any other value appends % for a prefix match.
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
                // A value that starts with '[' and contains ']' is treated as a bracketed code.
                // Only the text between '[' and the first ']' is kept, as an exact value:
                // "[S01]Supplier" gives "S01", and "[]" gives an empty string.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    // Without brackets the typed text is a prefix, e.g. "S0" gives "S0%".
                    parms.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }

            //库存区域前缀比较
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Stock-area class also matches by prefix, e.g. "02" gives "02%".
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            //库龄小于
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                // The age bounds skip Trim and are bound as decimals with no %. Empty strings are
                // dropped before the decimal conversion is tried.
                parms.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }

            //库龄大于
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                parms.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }
            // Empty when no condition qualifies.
            return parms;
        }

        /// <summary>
        /// Branch code is the sort column handed to the base report, matching the single group-by
        /// field.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }

    /// <summary>
    /// Row shape for this report; the numeric columns are nullable decimals. The summed names
    /// stock_qty, jcstock_qty, large_qty, stock_amt, jcstock_amt, stock_sale, stock_base,
    /// nottax_amt and no_dv_qty match the aliases in GetSumSqlString. The prices cost_price,
    /// sale_price and base_price are not in that list and are not totalled.
    /// </summary>
    public class RptStockQueryWStockDTO : BaseReportDTO
    {
        /// <summary>
        /// 分公司编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 分公司名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 型号
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 助记符
        /// </summary>
        public string item_rem { get; set; }

        /// <summary>
        /// 主营供应商
        /// </summary>
        public string item_supcust { get; set; }

        /// <summary>
        /// 计量单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 在途数量
        /// </summary>
        public decimal? jcstock_qty { get; set; }

        /// <summary>
        /// 大批量
        /// </summary>
        public decimal? large_qty { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? cost_price { get; set; }

        /// <summary>
        /// 库存额
        /// </summary>
        public decimal? stock_amt { get; set; }

        /// <summary>
        /// 在途额
        /// </summary>
        public decimal? jcstock_amt { get; set; }

        /// <summary>
        /// 批发价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 库存售价额
        /// </summary>
        public decimal? stock_sale { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? base_price { get; set; }

        /// <summary>
        /// 库存零售额
        /// </summary>
        public decimal? stock_base { get; set; }

        /// <summary>
        /// 商品分类
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品分类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 商品品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 库存区域
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 库存区域名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 供应商编码(辅助编码)
        /// </summary>
        public string item_subname { get; set; }

        /// <summary>
        /// 商品辅助属性
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 商品辅助属性
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 商品辅助属性
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 商品辅助属性
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 商品辅助属性
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 商品辅助属性
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? on_the_way_qty { get; set; }

        /// <summary>
        /// 合计数量
        /// </summary>
        public decimal? sum_stock_qty { get; set; }

        /// <summary>
        /// 不含税合计额
        /// </summary>
        public decimal? nottax_amt { get; set; }

        /// <summary>
        /// 进价系数
        /// </summary>
        public decimal? purchase_spec { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? no_dv_qty { get; set; }
    }
}
