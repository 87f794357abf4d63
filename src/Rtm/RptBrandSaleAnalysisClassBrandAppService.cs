/*
 * Builds the SQL for a sales report that totals daily sales, returns and gifts for each item-class
 * and brand pair. It also builds the matching SqlParameter list and the aggregate expressions for
 * a summary row. GetSqlString turns each filled-in condition into an AND clause and appends the
 * grant filters from the base class. GetParams must then supply a parameter for every placeholder
 * those clauses introduce, so both methods test the same keys in the same way. The inner query
 * groups daily rows, and the outer query derives the net quantity and amount columns that the sum
 * expressions total again.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 品牌销售分析表——货号类别
    /// </summary>
    public class RptBrandSaleAnalysisClassBrandAppService : BaseGroupReportAppService<RptBrandSaleAnalysisClassBrandDTO>
    {
        /// <summary>
        /// Overridden to true; what that changes is decided by the base report class.
        /// </summary>
        protected override bool ReportUseHisdb { get { return true; } }

        /// <summary>
        /// Returns the full report query with its single {0} slot filled by the WHERE clause, or
        /// left empty when no filter and no grant text apply.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner select groups by class number, class name, brand and brand name, so each
            // result row is one class–brand pair, and isnull turns empty sums into 0. The outer
            // select adds sum_qty = sale - return + gift (10 sold, 2 returned and 1 given gives 9)
            // and sum_amt = sale amount - return amount, which leaves the gift amount out. Because
            // of the left joins, daily rows without matching item info fall into a group with null
            // class and brand unless a filter on those columns drops them.
            string sql = @"
                select         cls.item_clsno,
                               cls.item_clsname,                                                     
	                           cls.item_brand,
                               cls.item_brandname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.giv_qty,
	                           cls.giv_amt,             
                               cls.pre_amt,                  
                               (cls.sale_qty - cls.ret_qty + cls.giv_qty) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt                                                        
                        FROM
                        ( SELECT                                                          
                               t_bd_item_cls.item_clsno,
	                           t_bd_item_cls.item_clsname,       
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,                       
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                            
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                           
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt                                           
                          FROM t_rm_daysum 
                            left join t_bd_item_info on t_bd_item_info.item_no = t_rm_daysum.item_no
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
                            left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand         
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no                                             
                            {0}
                               GROUP BY 
                               t_bd_item_cls.item_clsno,
                               t_bd_item_cls.item_clsname,       
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname
                        ) cls";
            // Collects AND fragments; the "1=1" added later lets every fragment start with AND.
            StringBuilder sb = new StringBuilder();            
            // A condition counts only when its key is present and its trimmed value is non-blank;
            // GetParams repeats this exact test, so a placeholder and its parameter always appear
            // together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match: GetParams appends %, so "01" matches every branch number starting
                // with 01.
                sb.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // This system setting chooses between an exact and a prefix brand match. GetParams
                // reads the same setting, and both reads must agree, or the parameter value will
                // not fit the form of the clause.
                var brandOneLeve6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandOneLeve6Bit == "1")
                {
                    sb.Append(" AND t_bd_item_info.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            // The grant fragments come from the base class, built from the given table and column
            // names; whatever text they return is appended unchanged after the user filters.
            string grantByBranch = GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantByBranch);
            string grantByClass = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantByClass);
            string grantByBrand = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantByBrand);
            // WHERE is added only when some fragment exists, so the placeholder stays empty when
            // nothing filters.
            string where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string result = string.Format(sql, where);
            return result;
        }

        /// <summary>
        /// Summary-row aggregates over the outer query's columns; each one also appears in
        /// GetSumDictionary with the same expression and should be kept in step with it.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }
        /// <summary>
        /// Maps each numeric report column to the aggregate used to total it.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>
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
        /// <summary>
        /// Lists only item_clsno, even though the query returns one row per class–brand pair.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>{
                "item_clsno"
            };
        }
        /// <summary>
        /// Returns no explicit order fields; GetDefaultSort supplies item_clsno.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> list = new List<string>();
            return list;
        }
        /// <summary>
        /// Builds exactly the parameters that GetSqlString referenced for the same conditions. When
        /// time is given, it replaces the end bound for ranges that end today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to no value, this early fixed bound is used, so the >=
                // test keeps every row.
                DateTime dateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) { dateTime = beginDate.Value; }
                sqlParameterList.Add(new SqlParameter("@beginDate", dateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // A far-future fallback used when the end token converts to no value, so the <=
                // test keeps every row.
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with time supplied, ends the range at that
                    // time. A past end date D becomes D 23:59:59, so the whole last day counts.
                    // Without time, today's date also gets 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateTime = time.Value;
                    }
                    else{
                        endDateTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }               
                sqlParameterList.Add(new SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE clause into a prefix match.
                sqlParameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParameterList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var brandOneLeve6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brandOneLeve6Bit == "1")
                {
                    // With the setting at "1", the value gets no wildcard, matching the "="
                    // clause.
                    sqlParameterList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParameterList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParameterList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            return sqlParameterList;
        }
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
    }
}
