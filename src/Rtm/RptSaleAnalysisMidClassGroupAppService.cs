/*
 * Builds a sales report that sums daily item sales per branch and per item class prefix, together
 * with the parameters, total expressions, grouping fields and sort that the base group report
 * service consumes. GetSqlString and GetParams read the same condition keys under the same
 * non-blank checks, so every @name placed in the SQL has a matching SqlParameter. Branch, class
 * and brand access fragments from the base class are appended to the same filter text. Query runs
 * the base query and can then drop rows carrying the subtotal marker.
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
    /// Report service for sales per branch and item class, typed to RptSaleAnalysisClassDTO rows.
    /// </summary>
    public class RptSaleAnalysisMidClassGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Returns the full SQL text: {0} in the template receives the WHERE clause built below and
        /// {1} receives the class code length.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query aggregates per branch and truncated class code; the outer query adds
            // sum_qty as sale minus returns plus giveaways (10 sold, 2 returned, 1 given gives 9)
            // and sum_amt as sale minus return amount. Pre-tax amount divides each row's net
            // amount by 1 plus sale_tax before summing, so 113 net at 0.13 gives 100 pre-tax and
            // 13 tax. Because this goes through string.Format, any literal brace added here must
            // be doubled.
            string sqlHead = @"select 
                               cls.branch_clsno,
                               cls.branch_clsname,
                               cls.branch_no,
	                           cls.branch_name,	                           
	                           cls.item_clsno,
                               cls.item_clsname,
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
                               t_bd_branch_info.branch_clsno,
                               ba.branch_clsname,
                               t_rm_daysum.branch_no,
	                           t_bd_branch_info.branch_name,	                           
                               left(t_bd_item_info.item_clsno,{1}) as item_clsno, 
                               item_clsname = dbo.fn_get_cls_name(left(t_bd_item_info.item_clsno,{1})),                          
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                             
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                      
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt,
  isnull(sum((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0))),0) as not_tax_amt,
                               isnull(sum((ISNULL(t_rm_daysum.sale_amt,0) - ISNULL(t_rm_daysum.ret_amt,0)) - ((isnull(t_rm_daysum.sale_amt,0) - isnull(t_rm_daysum.ret_amt,0))/(1 + isnull(t_bd_item_info.sale_tax,0)))),0) as tax_amt
                                                                                        
                          FROM t_rm_daysum with(nolock) left join t_bd_item_info with(nolock) on t_rm_daysum.item_no = t_bd_item_info.item_no
                            left join t_bd_item_cls with(nolock) on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
                            left join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no = t_rm_daysum.branch_no
                            left join t_bd_branch_area ba with(nolock) on ba.branch_clsno = t_bd_branch_info.branch_clsno
                            {0}
                               GROUP BY 
                                t_bd_branch_info.branch_clsno,
                                ba.branch_clsname,
                                t_rm_daysum.branch_no,
                                t_bd_branch_info.branch_name,                                
                                left(t_bd_item_info.item_clsno,{1}) 
                        ) cls";

            // Collects AND-prefixed filter fragments; each one must stay in step with the
            // parameter added for the same key in GetParams.
            StringBuilder sqlBody = new StringBuilder();
            // Used both to truncate class codes and as the minimum code length, so a code such as
            // 01020304 is grouped under 0102.
            string item_clsno_length = "4";
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // GetParams supplies the begin date, falling back to the earliest default when the
                // value does not parse to a date.
                sqlBody.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }

            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // GetParams supplies the end date already stretched to the end of that day, or to
                // the current time for today and later.
                sqlBody.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends a % to the branch value, so this is a prefix match.
                sqlBody.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            //商品类型编号
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Filters on the full item class code with a prefix match, while grouping still
                // uses only the first four characters.
                sqlBody.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Branch class filter, also a prefix match through the % added in GetParams.
                sqlBody.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            //营业类型
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Keeps rows whose first four branch_no characters equal the branch_no of some
                // branch with the requested trade type.
                sqlBody.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }

            #region 控制数据查看权限
            // Access fragments follow the user filters; each is appended verbatim, so each must
            // begin with AND or be empty.
            string grantByBranchSql = GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlBody.Append(grantByBranchSql);

            string grantByClass = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlBody.Append(grantByClass);

            string grantByBrand = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlBody.Append(grantByBrand);
            #endregion

            // WHERE 1=1 lets every fragment start with AND. The class length check is added only
            // when some fragment exists, so with no filters and empty access fragments, items with
            // shorter or missing class codes are not filtered out.
            string where = sqlBody.Length > 0 ? string.Format(" WHERE 1=1 AND LEN(t_bd_item_info.item_clsno) >= {1} {0}", sqlBody.ToString(), item_clsno_length) : "";
            // The length fills every {1} in the template, keeping the selected and grouped class
            // expressions identical.
            string sql = string.Format(sqlHead, where, item_clsno_length);
            return sql;
        }

        /// <summary>
        /// Total columns for the nine summed measures; the pre-tax and tax amounts are not part of
        /// these totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// Maps each summed column name to its SUM expression, covering the same nine columns as
        /// GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"sale_qty", new SumExpression("SUM(sale_qty)") },
                {"sale_amt", new SumExpression("SUM(sale_amt)") },
                {"ret_qty", new SumExpression("SUM(ret_qty)") },
                {"ret_amt", new SumExpression("SUM(ret_amt)") },
                {"giv_qty", new SumExpression("SUM(giv_qty)") },
                {"giv_amt", new SumExpression("SUM(giv_amt)") },
                {"pre_amt", new SumExpression("SUM(pre_amt)") },
                {"sum_qty", new SumExpression("SUM(sum_qty)") },
                {"sum_amt", new SumExpression("SUM(sum_amt)") }
            };
        }

        /// <summary>
        /// Branch class and branch are the grouping fields handed to the base class.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "branch_clsno", "branch_no" };
        }

        /// <summary>
        /// No extra ordering fields; GetDefaultSort supplies the ordering.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> list = new List<string>();
            return list;
        }

        /// <summary>
        /// Builds parameters under the same key checks as GetSqlString, so each SQL placeholder has
        /// a value.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used when the text is not blank but converts to a null date.
                DateTime beginDateToOrder = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginDateToOrder = beginDate.Value;
                ps.Add(new SqlParameter("@beginDate", beginDateToOrder));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback used when the end date converts to null.
                DateTime endDateToOrder = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    DateTime endDateTime = endDate.Value;
                    // An end date of today or later, with a time supplied, is capped at that time;
                    // otherwise a date at midnight is pushed to 23:59:59 of that day so the whole
                    // day is included.
                    if (DateTime.Compare(endDateTime, DateTime.Now.Date) >= 0 && time.HasValue) //如果查询当天日报表，结束时间重置为当前时间
                    {
                        endDateToOrder = time.Value;
                    }
                    else
                    {
                        endDateToOrder = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ps.Add(new SqlParameter("@endDate", endDateToOrder));
            }
            //门店编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE into a prefix match, so 01 matches 01, 0101 and
                // 012.
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            //商品类型编号
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Prefix match on the full class code, so a two-character value selects every
                // class beneath it.
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Same prefix rule for the branch class code.
                ps.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));

            }
            //营业类型
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // Trade type is passed without a wildcard because the SQL compares it with an
                // equality test.
                ps.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return ps;
        }

        /// <summary>
        /// Default ordering groups rows by branch class, then branch.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }

        /// <summary>
        /// Delegates paging, sorting and execution to the base class, then filters the returned
        /// rows.
        /// </summary>
        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            List<RptSaleAnalysisClassDTO> list = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // hasSum is true when the key is absent or null, or when its value is 1; any other
            // value makes it false and removes marker rows.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? conditions["hasSum"].ToObject<string>() == "1" ? true : false : true;
            if (!hasSum)
            {
                // Removes rows whose branch number or branch class contains the subtotal text; the
                // null checks keep rows without those values from throwing.
                list.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                list.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return list;
        }
    }
}
