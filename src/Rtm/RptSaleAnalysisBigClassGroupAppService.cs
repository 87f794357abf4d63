/*
 * Builds the SQL for a sales report that totals daily sales rows per branch and per two-character
 * item class prefix, and trims subtotal rows from the result on request. GetSqlString wraps a
 * grouped query over t_rm_daysum, joined to item, item class, branch and branch area tables, in an
 * outer select. Its WHERE clause comes from the request conditions and the permission fragments.
 * GetParams must supply a parameter for every placeholder GetSqlString emits, so both test the
 * same keys in the same way. The other overrides give the base report class its summed columns,
 * grouping fields and sort, and Query post-processes the base result.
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
    /// Report service for the class-level sales analysis; the generic argument is the row type the
    /// base class fills from the query columns.
    /// </summary>
    public class RptSaleAnalysisBigClassGroupAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        /// <summary>
        /// Returns the full query text; placeholder {0} receives the WHERE clause and {1} the class
        /// prefix length, and both must be filled by the single string.Format call at the end.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The untaxed amount is (sale_amt - ret_amt) / (1 + sale_tax). For example, with a
            // sale of 113, no returns and sale_tax 0.13, not_tax_amt is 100 and tax_amt is 13. A
            // null sale_tax is replaced by 0 before the division.
            string format = @"select 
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
            // Collects predicates; each fragment appended in this method begins with AND so it can
            // follow the " WHERE 1=1 " prefix added below.
            StringBuilder builder = new StringBuilder();
            // A key that is present but holds only whitespace adds no predicate, matching the test
            // GetParams uses before it creates @beginDate.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            // LIKE is paired with a trailing % added in GetParams, so this is a prefix match on
            // the branch number rather than an equality test.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }

            // Keeps rows whose branch number's first four characters equal the number of a branch
            // with the requested trade type; a row with no matching branch row has its branch_no
            // replaced by an empty string, which no branch number of that trade type can match.
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                builder.Append(" AND LEFT(ISNULL(t_bd_branch_info.branch_no,''),4 ) in(select branch_no from dbo.t_bd_branch_info where trade_type=@trade_type)");
            }
            //店的权限
            string grantByBranch = GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The permission fragments are appended after the request filters, so they narrow the
            // result further and are never replaced by them.
            builder.Append(grantByBranch);
            // 小类权限
            string grantByClass = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(grantByClass);
            // 品牌
            string grantByBrand = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(grantByBrand);
            // When no filter and no permission text was added, the WHERE clause is omitted
            // entirely and {0} becomes an empty string.
            string CONDITION_STRING = builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder.ToString()) : "";
            // Passing "2" makes left(item_clsno, 2) group by the first two characters, so classes
            // "010305" and "0199" both fall under "01".
            string sqlString = string.Format(format, CONDITION_STRING, "2");
            return sqlString;
        }
        /// <summary>
        /// Lists nine summed columns; not_tax_amt and tax_amt are not among them, and this list
        /// must stay in step with GetSumDictionary.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }
        /// <summary>
        /// Maps each output column name to the SUM expression for it, covering the same nine
        /// columns as GetSumSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression> {
                {"sale_qty",new SumExpression("SUM(sale_qty)")},{"sale_amt",new SumExpression("SUM(sale_amt)")},
                {"ret_qty",new SumExpression("SUM(ret_qty)")},{"ret_amt",new SumExpression("SUM(ret_amt)")},
                {"giv_qty",new SumExpression("SUM(giv_qty)")},{"giv_amt",new SumExpression("SUM(giv_amt)")},
                {"pre_amt",new SumExpression("SUM(pre_amt)")},{"sum_qty",new SumExpression("SUM(sum_qty)")},{"sum_amt",new SumExpression("SUM(sum_amt)")},
            };
        }
        /// <summary>
        /// Field names handed to the base class as the report's grouping levels, branch class first
        /// and then branch.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>() { "branch_clsno", "branch_no"};
        }
        /// <summary>
        /// Returns an empty list, so no extra ordering fields are given to the base class beyond
        /// the default sort.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> fields = new List<string>();
            return fields;
        }
        /// <summary>
        /// Builds the parameters for the placeholders GetSqlString emitted; each key check mirrors
        /// the one there, so a parameter exists exactly when its predicate does.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A value that converts to null falls back to a far-past start, leaving the lower
                // bound open.
                DateTime beginDateValue = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    beginDateValue = beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", beginDateValue));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // A null end date falls back to a far-future value, leaving the upper bound open.
                DateTime endDateValue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later uses the supplied time when one is given;
                    // otherwise the end date is extended to 23:59:59 on that day so sales made
                    // during the whole day are included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endDateValue = time.Value;
                    else
                        endDateValue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sqlParams.Add(new SqlParameter("@endDate", endDateValue));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending % turns the LIKE into a prefix match: input "0102" becomes "0102%" and
                // matches "010205".
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("divOrganizationType") && !string.IsNullOrEmpty(conditions["divOrganizationType"].ToObject<string>().Trim()))
            {
                // The trade type is passed without a wildcard because the SQL compares it with =.
                sqlParams.Add(new SqlParameter("@trade_type", conditions["divOrganizationType"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }
        /// <summary>
        /// The default ordering is branch class and then branch, the same fields used for grouping.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_clsno,branch_no";
        }
        /// <summary>
        /// Runs the base query first; the subtotal rows it returns are removed afterwards instead
        /// of being excluded from the SQL.
        /// </summary>
        public override List<RptSaleAnalysisClassDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var data = base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);
            // hasSum is true when the key is absent or null, and when present it is true only for
            // the exact string "1"; for example "0" or "true" both give false.
            bool hasSum = conditions.ContainsKey("hasSum") && conditions["hasSum"] != null ? (conditions["hasSum"].ToObject<string>() == "1" ? true : false) : true;
            if (!hasSum)
            {
                //去掉小计
                data.RemoveAll(t => t.branch_no != null && t.branch_no.Contains("小计"));
                // A subtotal row may carry its 小计 label in either branch_no or branch_clsno, so
                // both fields are checked and null values are skipped before Contains is called.
                data.RemoveAll(t => t.branch_clsno != null && t.branch_clsno.Contains("小计"));
            }
            return data;
        }

    }
}
