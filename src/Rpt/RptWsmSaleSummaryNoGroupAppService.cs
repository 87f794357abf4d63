/*
 * Builds and runs a store sales summary report from the daily sales table, with one row per store
 * and item, joined to item, store, brand, category, attribute, area and store-price data.
 * GetSqlString assembles the SQL text and GetParams supplies the SqlParameters it refers to; both
 * test each condition key in the same way, so every @name appended to the SQL has a matching
 * parameter only when that condition is present and non-blank. The sum, group-by, order and
 * default-sort overrides give the base report class its totals and grouping columns. Query runs
 * the base query and then may drop the subtotal rows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 门店销售汇总查询 查询视图逻辑实现
    /// </summary>
    public class RptWsmSaleSummaryNoGroupAppService : BaseGroupReportAppService<RptWsmSaleSummaryNoGroupDTO>
    {
        /// <summary>
        /// Returns the SQL with both format slots filled: {0} becomes the WHERE clause built from
        /// the date, store, item and store-permission filters, and {1} becomes the supplier-name
        /// expression.
        /// </summary>
        protected override string GetSqlString( Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
                                                string currentOperId,
                                                string currentBranchNo,
                                                string currentBranchTradeType,
                                                bool isAreaLogin,
                                                string currentAreaNo)
        {
            // Supplier names are shown only when the current store is "0000" or the branch service
            // reports "1" for it; otherwise every row gets the literal '****'.
            var isVisibleSup = false;
            BranchService serBranch = new BranchService();
            if (currentBranchNo == "0000" || serBranch.GetIsSupVisible(currentBranchNo) == "1")
            {
                isVisibleSup = true;
            }
            #region  语句
            StringBuilder strSqlView = new StringBuilder();
            // Net figures are computed per group: sum_qty adds sales and gifts and subtracts
            // returns, while sum_amt leaves out gift amounts. For example, so_qty 4 and pos_qty 6
            // with 2 given and 1 returned give sum_qty 11; so_amt 40 and pos_amt 60 with 10
            // returned give sum_amt 90. The tax split divides net amount by 1 + sale_tax, so 113
            // at rate 0.13 gives 100 untaxed and 13 tax; a null rate counts as 1, which halves the
            // amount.
            strSqlView.Append(@"
SELECT 
t_bd_branch_info.branch_no,t_bd_branch_info.branch_name,b.item_no,   
b.item_name as item_name,
ROUND(sum(e.so_qty)+SUM(e.pos_qty),4) as sale_qty,   
ROUND(sum(e.so_amt)+SUM(e.pos_amt),4) as sale_amt,   
ROUND(sum(e.pos_ret_qty),4) as ret_qty,   --去除赠送退货影响
ROUND(sum(e.pos_ret_amt),4) as ret_amt,   
ROUND(sum(e.pos_send_qty),4) as giv_qty,   
ROUND(sum(e.pos_send_amt),4) as giv_amt,  
ROUND(sum(e.pos_dct_amt),4) as pre_amt,
ROUND(sum(e.so_qty)+SUM(e.pos_qty)+sum(e.pos_send_qty)-sum(e.pos_ret_qty),4) as sum_qty,
round(sum(e.so_amt)+SUM(e.pos_amt)-sum(e.pos_ret_amt),4) as sum_amt,
g.sale_price as sale_branch_price,g.price,b.item_subno,   
b.item_subname,b.unit_no,b.item_size,b.item_clsno as item_clsno,
c.item_clsname as item_clsname,b.item_brand,d.item_brandname as item_brandname,
(case b.combine_sta when '0' then '普通商品' when '1' then '捆绑商品' when '2' then '制单拆分' 
WHEN '3' then '制单组合' when '4' then '自动转货' when 'A' then '混售商品' when 'P' then '自动加工'  end) 
AS combine_sta,
f.branch_clsno,f.branch_clsname,pro_code1 = s1.code_name, pro_code2 = s2.code_name,
pro_code3 = s3.code_name,pro_code4 = s4.code_name,pro_code5 = s5.code_name,pro_code6 = s6.code_name,
round(sum(isnull((e.pos_amt+e.so_amt - e.pos_ret_amt)/(1 + isnull(b.sale_tax,1)),0)),4) as not_tax_amt,  --不含税金额
round(sum((e.pos_amt+e.so_amt - e.pos_ret_amt) - (isnull((e.pos_amt+e.so_amt  - e.pos_ret_amt)/(1 + isnull(b.sale_tax,1)),0))),4) as tax_amt,    --税额
b.sale_tax,  --税率
(case 
when g.sale_flag ='0' then '正常' 
when g.sale_flag ='1' then '停售' 
when g.sale_flag ='2' then '淘汰' 
when g.sale_flag ='3' then '停购' 
else '其他' end ) as sale_flag ,--商品状态
b.main_supcust,
{1} as sup_name
FROM t_da_jxc_daysum e");
            // The item filters and permission SQL appended straight after this join become part of
            // its ON condition, so they must begin with AND.
            strSqlView.Append(" inner join t_bd_item_info b on e.item_no = b.item_no ");
            // The category and brand permission fragments come from the base class and are
            // appended here, before the optional item filters.
            string classGrantSql = this.GrantByClass("b", "item_clsno", conditions, currentOperId,
                 currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strSqlView.Append(classGrantSql);
            string brandGrantSql = this.GrantByBrand("b", "item_brand",
                   conditions, currentOperId,
                   currentBranchNo, currentBranchTradeType,
                   isAreaLogin, currentAreaNo);
            strSqlView.Append(brandGrantSql);
            #region 组合
            // Each item filter is added only when its condition key exists and is non-blank after
            // trimming; GetParams uses the same test, so the text and the parameters stay in step.
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                strSqlView.Append(" AND b.item_subno LIKE @item_subno");    // 货号(简码)
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strSqlView.Append(" AND b.item_clsno LIKE @item_clsno");    // 品类
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit system value decides between an exact match and a
                // prefix LIKE; GetParams reads the same value so that the parameter has or lacks
                // the trailing % to match.
                var ItemBrandIsOne = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);//商品品牌是否一级六位编码
                //商品品牌是否是一级 是一级是精准查询 并且成本管理时采购入库效率会好

                if (ItemBrandIsOne == "1")
                {
                    strSqlView.Append(" AND b.item_brand = @item_brand"); // 品牌
                }
                else
                {
                    strSqlView.Append(" AND b.item_brand LIKE @item_brand"); // 品牌
                }

            }
            // The supplier filter tests the item's main supplier, not the supplier-name column
            // shown in the output.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strSqlView.Append(" AND b.main_supcust LIKE @supcust_no"); // 供应商
            }
            // GetParams passes combine_sta without a trailing %, so this LIKE compares against the
            // value exactly as given.
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                strSqlView.Append(" AND b.combine_sta LIKE @combine_sta"); // 组合类别
            }

            #endregion
            // Store filters follow this join and join its ON condition in the same way that the
            // item filters join the item join.
            strSqlView.Append(" inner join t_bd_branch_info on t_bd_branch_info.branch_no = e.branch_no ");
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                strSqlView.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }
            // The first four characters of the sales row's store code must equal the code of a
            // store whose trade_type is the chosen value.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                strSqlView.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            // Every join after the two inner joins is a left join, so missing brand, category,
            // attribute, area or price data leaves nulls and does not drop sales rows. Store
            // prices are looked up by the first four characters of the sales store code. The {0}
            // slot sits before GROUP BY so the WHERE clause ends up in a valid place.
            strSqlView.Append(@" left join t_bd_item_brand d on b.item_brand=d.item_brand
                left join t_bd_item_cls c on c.item_clsno = b.item_clsno
                LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
                LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
                LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
                LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
                LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
                LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6      
                left join t_bd_branch_area f on f.branch_clsno = t_bd_branch_info.branch_clsno   
                left join t_pc_branch_price g on g.branch_no = left(e.branch_no,4) and g.item_no=e.item_no
                {0}
                GROUP BY g.sale_flag,b.combine_sta,f.branch_clsno,f.branch_clsname,t_bd_branch_info.branch_no,t_bd_branch_info.branch_name,b.item_no,b.item_name,g.sale_price,g.price,
                b.item_subno,b.item_subname,b.unit_no,b.item_size,b.item_clsno,c.item_clsname,b.item_brand,d.item_brandname,s1.code_name,s2.code_name,s3.code_name, s4.code_name,s5.code_name,s6.code_name,b.sale_tax,b.main_supcust");
            #endregion

            #region 子句
            // Conditions collected here filter the daily sales table e and go into the WHERE slot,
            // not into a join condition.
            StringBuilder strCondition = new StringBuilder();

            //查询日期
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strCondition.Append(" AND e.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strCondition.Append(" AND e.oper_date <= @endDate ");
            }
            // Store and item codes are matched as prefixes because GetParams appends % to them.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strCondition.Append(" AND e.branch_no LIKE @branch_no"); //门店编码
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strCondition.Append(" AND e.item_no LIKE @item_no");  //商品编码
            }

            // Store permission SQL is added last and goes through the same emptiness check as the
            // other WHERE filters.
            string branchGrantSql = this.GrantByBranch("e", "branch_no", conditions, currentOperId,
                currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strCondition.Append(branchGrantSql);
            #endregion

            // When no filter or permission text was built, no WHERE is emitted; otherwise "1=1"
            // lets every fragment start with AND.
            string noGroupCondition = strCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", strCondition.ToString()) : "";
            // string.Format works on the whole SQL text, so any new literal brace in the SQL above
            // would have to be doubled.
            string strSql = string.Format(strSqlView.ToString(), noGroupCondition,isVisibleSup ? "dbo.fn_get_sup_name(b.main_supcust, 'S')" : "'****'");
            return strSql;
        }

        /// <summary>
        /// Re-sums only the quantity and amount columns from the inner query; prices, tax figures
        /// and descriptive columns are not totalled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// Maps each summable output column to the SQL aggregate used for it, covering the same
        /// nine columns as GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            var dict = new Dictionary<string, SumExpression>
            {
                { "sale_qty", new SumExpression("SUM(sale_qty)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "ret_qty", new SumExpression("SUM(ret_qty)") },
                { "ret_amt", new SumExpression("SUM(ret_amt)") },
                { "giv_qty", new SumExpression("SUM(giv_qty)") },
                { "giv_amt", new SumExpression("SUM(giv_amt)") },
                { "pre_amt", new SumExpression("SUM(pre_amt)") },
                { "sum_qty", new SumExpression("SUM(sum_qty)") },
                { "sum_amt", new SumExpression("SUM(sum_amt)") },
            };
            return dict;
        }

        /// <summary>
        /// Only branch_no is given as a grouping column, which matches the subtotal rows that Query
        /// looks for in branch_no.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            List<string> groupFields = new List<string>
            {
                "branch_no"
            };

            return groupFields;
        }

        /// <summary>
        /// 排序方式：
        /// 排序优先级最高的放位置0处
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            // An empty list means this report gives no fixed sort columns of its own.
            List<string> lstFields = new List<string>()
            {
            };
            return lstFields;
        }

        /// <summary>
        /// Builds one parameter for each filter that GetSqlString added, using the same key-present
        /// and non-blank checks.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParam = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that fails to yield a value falls back to the fixed early default,
                // so the lower bound keeps every row.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime _beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue)
                    _beginDate = beginDate.Value;
                lstParam.Add(new SqlParameter("@beginDate", _beginDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The end date defaults to a far-future value when no date is parsed. An end date
                // of today or later, with a time supplied, is capped at that time.
                DateTime _endDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        // Any other end date is moved to 23:59:59 of that day, so a day D includes
                        // rows stamped up to D 23:59:59 and the comparison in GetSqlString stays
                        // inclusive.
                        _endDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                lstParam.Add(new SqlParameter("@endDate", _endDate));
            }
            // Values used with LIKE get a trailing % so that they act as prefix matches.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //门店编码
                lstParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                //商品编码
                lstParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                // 货号（简码）
                lstParam.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // 品类
                lstParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Reads the system setting again so the parameter value matches the = or LIKE form
            // that GetSqlString chose.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var ItemBrandIsOne = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);//商品品牌是否一级六位编码
                //商品品牌是否是一级 是一级是精准查询 并且成本管理时采购入库效率会好

                if (ItemBrandIsOne == "1")
                {
                    lstParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim())); // 品牌
                }
                else
                {
                    lstParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%")); // 品牌
                }

            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%")); // 供应商
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                //门店类型
                lstParam.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                //门店经营方式
                lstParam.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            // The division type goes in without a %, as it is compared with = in the subquery.
            if (conditions.ContainsKey("combine_sta") && !string.IsNullOrEmpty(conditions["combine_sta"].ToObject<string>().Trim()))
            {
                // 组合类别
                lstParam.Add(new SqlParameter("@combine_sta", conditions["combine_sta"].ToObject<string>().Trim()));
            }
            // Applied after all the report-specific parameters have been added to the list.
            FilterExactQueryFields(conditions, lstParam);
            return lstParam;
        }


        /// <summary>
        /// Rows are sorted by branch_no when no other sort is asked for.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Matches the subtotal rows, which carry their marker text inside branch_no, and skips
        /// rows whose branch_no is null.
        /// </summary>
        private static Predicate<RptWsmSaleSummaryNoGroupDTO> predicate = t => t.branch_no != null && t.branch_no.Contains("小计");
        //过滤不要的数据
        public override List<RptWsmSaleSummaryNoGroupDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc,
            Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // The base query runs first; filtering happens after it on the returned list.
            var result = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // hasSum is true when the key is missing or null, and otherwise only when the value is
            // "1". When it is false, every subtotal row is removed from the result.
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"]!=null ? conditions["hasSum"].ToObject<string>() == "1":true;
            if (!hasSum)
                result.RemoveAll(predicate);
            return result;
        }
    }
}
