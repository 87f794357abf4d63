/*
 * Builds the SQL for a sales report that totals daily summary rows per store and item, adds store
 * category columns, and trims subtotal rows from the result. GetBranchSqlString fills a #branch
 * temp table with the stores the operator may see. The main query from GetSqlString inner-joins
 * that table, so the branch statement must run first on the same connection. GetParams supplies
 * every @ parameter both queries use, testing the same condition keys and the same brand setting,
 * so SQL text and parameters must be changed together. GetGroupByFields, GetSumDictionary and
 * GetDefaultSort describe the category and store subtotals, and Query removes them when hasSum is
 * not "1".
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 品类品牌销售分析 报表应用服务类
    /// </summary>
    public class RptSaleAnalysisBranchAppService : BaseGroupReportAppService<RptSaleAnalysisBranchDTO>
	{
        /// <summary>
        /// 报表应用(该报表使用 历史库的连接字符串 true  不使用historydb false)
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the main query text: an inner select grouped by store category, store and item,
        /// wrapped by an outer select that derives net quantity and amount. Conditions appended
        /// right after each JOIN extend that join's ON clause, while the date and store filters go
        /// into a WHERE clause placed at the {0} marker.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
           string currentOperId,
           string currentBranchNo,
           string currentBranchTradeType,
           bool isAreaLogin,
           string currentAreaNo)
        {
            string tradeVersions = _sysSetSrv.GetSystemValByVarId("TradeVersions", "1", true);
            // sum_qty adds gifts back in while sum_amt does not: sale 10, return 2 and gift 1 give
            // sum_qty 9, while sale_amt 100 and ret_amt 20 give sum_amt 80. not_tax_amt divides
            // each row's net amount by 1 plus the item's sale_tax, so 113 at 0.13 gives 100 and
            // tax_amt 13. A null rate counts as 0, making tax_amt 0.
            StringBuilder strSql = new StringBuilder(@"
                select cls.branch_no,
	                           cls.branch_name,
	                           cls.branch_clsno,
                               cls.branch_clsname,
	                           cls.item_no,
                               cls.item_name,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.giv_qty,
	                           cls.giv_amt,
                               cls.pre_amt,
                               (cls.sale_qty - cls.ret_qty + cls.giv_qty) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt,
                               cls.not_tax_amt,            --不含税金额 
	                           cls.tax_amt                 --税额                                  
                        FROM
                        ( SELECT 
                               h.branch_clsno,
                               h.branch_clsname,
                               t_rm_daysum.branch_no,
	                           h.branch_name,	                           
                               t_bd_item_info.item_no,
	                           t_bd_item_info.item_name,  
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                     
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,  
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
                               isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0))),0) as not_tax_amt,
                               isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt
                          FROM t_rm_daysum  with(nolock)
                          ");

            // The item join supplies names, tax rates, and the class and brand columns that the
            // permission and brand filters below test.
            strSql.Append(@" inner join t_bd_item_info  with(nolock) on t_rm_daysum.item_no = t_bd_item_info.item_no ");

            //商品分类权限范围
            string class_conditions = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Appended right after the item join's ON clause, so the returned text lands in that
            // join's condition.
            strSql.Append(class_conditions);

            //商品品牌权限范围
            string brand_conditions = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strSql.Append(brand_conditions);

            //商品品牌查询条件
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                // The same setting is read again in GetParams. "1" means an exact brand match and
                // anything else means a prefix match, and the two reads must agree for the
                // parameter to fit the operator.
                string brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level == "1")
                {
                    strSql.Append(" AND t_bd_item_info.item_brand = @item_brand");
                }
                else
                {
                    strSql.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                }
            }

            // #branch is the temp table built by GetBranchSqlString; this inner join drops every
            // summary row whose store is not in it.
            strSql.Append(" INNER JOIN #branch h ON h.branch_no = t_rm_daysum.branch_no ");

            //门店分类交集条件
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                // Extends the #branch join. @branch_clsno gets a trailing % from GetParams, so a
                // category code also matches every code that starts with it.
                strSql.Append(" AND h.branch_clsno LIKE @branch_clsno");
            }

            //交易渠道	
            if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<String>().Trim()))
            {
                // Keeps stores whose first four branch_no characters are a branch_no with the
                // given trade_type; for example, store 00010203 passes when 0001 has that trade
                // type.
                strSql.Append(" AND LEFT(ISNULL(h.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            // {0} is reserved for the WHERE clause, which String.Format fills below. It sits
            // inside the inner select before GROUP BY because the filters test raw t_rm_daysum
            // columns.
            strSql.Append(@"  
                            {0}
                             GROUP BY 
                                h.branch_clsno,
                                h.branch_clsname,
                                t_rm_daysum.branch_no,
                                h.branch_name,
                                t_bd_item_info.item_no,
                                t_bd_item_info.item_name                             
                        ) cls ");

            StringBuilder strWhereSql = new StringBuilder();
            #region 查询条件

            //开始日期
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                strWhereSql.Append(" AND t_rm_daysum.oper_date >= @beginDate");
            }

            //结束日期
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                strWhereSql.Append(" AND t_rm_daysum.oper_date <= @endDate");
            }

            //门店精确搜索
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                strWhereSql.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }

            #endregion
            // 1=1 lets every collected filter begin with AND. With no filters the placeholder
            // becomes an empty string and no WHERE is emitted.
            string whereSql = strWhereSql.Length > 0 ? string.Format(@" WHERE 1=1 {0}", strWhereSql.ToString()) : "";
            string strSqlString = String.Format(strSql.ToString(), whereSql);

            return strSqlString;
        }

        /// <summary>
        /// Returns a SELECT INTO statement that creates #branch with each visible store and its
        /// category name. The inner join to t_bd_branch_area drops stores whose category has no row
        /// there.
        /// </summary>
        protected override string GetBranchSqlString(Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            var sql = "";

            sql = @"SELECT branch_no, branch_name, a.branch_clsno, b.branch_clsname
                        INTO #branch
                        FROM t_bd_branch_info a 
                        INNER JOIN t_bd_branch_area b ON a.branch_clsno = b.branch_clsno {0};";

            StringBuilder strWhereSql = new StringBuilder();


            //记录归属分类交集条件
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                strWhereSql.Append(" AND a.branch_clsno LIKE @branch_clsno");
            }
            //门店数据权限
            string conds = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            strWhereSql.Append(conds);

            string whereSql = strWhereSql.Length > 0 ? string.Format(@" WHERE 1=1 {0}", strWhereSql.ToString()) : "";

            string strSqlString = String.Format(sql, whereSql);

            return strSqlString;
        }
      
        /// <summary>
        /// Returns the aggregate select list for totals; each alias must match a column name
        /// produced by GetSqlString's outer select.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {

            // Keys name the report columns that get a total, and each SumExpression is the
            // aggregate computed for that column.
            return new Dictionary<string, SumExpression>()
            {

                {"sale_qty",new SumExpression("SUM(sale_qty)")},
                {"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"ret_qty",new SumExpression("SUM(ret_qty)")},
                {"ret_amt",new SumExpression("SUM(ret_amt)")},
                {"giv_qty",new SumExpression("SUM(giv_qty)")},
                {"giv_amt",new SumExpression("SUM(giv_amt)")},
                {"pre_amt",new SumExpression("SUM(pre_amt)")},
                {"sum_qty",new SumExpression("SUM(sum_qty)")},
                {"sum_amt",new SumExpression("SUM(sum_amt)")} 
            };

        }

        protected override List<string> GetGroupByFields()
        {
            // Grouping levels in order: store category first, then store within it, the same order
            // GetDefaultSort uses.
            return new List<string> { "branch_clsno", "branch_no" };
        }

        protected override List<string> GetOrderByFields()
        {
            List<string> groupFields = new List<string>();
            return groupFields;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {            
            // Each parameter is added under the same condition test used when the SQL was built,
            // so every @ name in the text gets a value and none is extra.
            List<SqlParameter> parameters = new List<SqlParameter>();
            //开始日期
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<String>().Trim()));
            }

            //结束日期
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@endDate", conditions["endDate"].ToObject<String>().Trim()));
            }

            //门店精确搜索
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // A trailing % makes the LIKE a prefix match: 0101 finds both 0101 and 010123.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            //商品品牌查询条件
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                string brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level == "1")
                {
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim()));
                }
                else
                {
                    // When brand_one_level_6bit is not "1", the brand is matched as a prefix, so
                    // 01 matches both 01 and 0102.
                    parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
                }
            }

            //门店分类交集条件
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<String>().Trim() + "%"));
            }

            //交易渠道  
            if (conditions.ContainsKey("divOrganizationType") && !String.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<String>().Trim()))
            {
                // The divOrganizationType value is bound as @trade_type, the name used in the
                // channel subquery.
                parameters.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<String>().Trim()));
            }
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }

        public override List<RptSaleAnalysisBranchDTO> Query(Dictionary<int, object> mapping,
            int? pageIndex, int? pageSize, string sort, bool asc,
            Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo,
            DateTime? time)
        {

            var queryDtos = base.Query(mapping, pageIndex, pageSize, sort, asc,
                conditions,
                currentOperId,
                currentBranchNo,
                currentBranchTradeType,
                isAreaLogin, currentAreaNo, time);

            // hasSum defaults to true when the key is absent or null. Otherwise only the string
            // "1" keeps it true, so "0" or "" removes subtotals.
            var hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" : true;

            if (!hasSum)//登记了汇总就把总记录删除，合计显示了所有的数据。
            {
                // Subtotal rows are recognised by the marker 小计 in branch_no or branch_clsno. Null
                // codes are skipped so Contains is never called on null.
                queryDtos.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                queryDtos.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }

            return queryDtos;
        }
    }
}
