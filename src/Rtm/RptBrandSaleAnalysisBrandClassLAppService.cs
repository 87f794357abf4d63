/*
 * Builds a brand sales report like the brand-by-class one, but it joins each item to the class
 * whose number equals the first two characters of the item's class number. GetSqlString produces
 * the query text with a {0} slot for a WHERE clause, and GetParams builds the matching
 * SqlParameter list. Both methods test each condition with the same predicate, so every @name in
 * the text has exactly one parameter. The remaining overrides name the totalled columns, the
 * grouping field and the default sort for the group report base.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Rows map to RptBrandSaleAnalysisBrandClassLDTO by matching its property names to the
    /// lowercase aliases of the query.
    /// </summary>
    public class RptBrandSaleAnalysisBrandClassLAppService : BaseGroupReportAppService<RptBrandSaleAnalysisBrandClassLDTO>
    {
        /// <summary>
        /// 设置报表是否使用历史数据库
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                // Fixed value: no query condition can move this report to the other database.
                return true;
            }
        }

        /// <summary>
        /// 获取Sql语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前登录用户OperId（派生类可能会用到）</param>
        /// <param name="currentBranchNo">当前登录用户部门（派生类可能会用到）</param>
        /// <param name="isAreaLogin">是否区域管理员</param>
        /// <param name="currentAreaNo">当前登录用户区域（派生类可能会用到）</param>
        /// <returns>sql语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sums per brand and two-character class. isnull keeps every inner total non-null, so
            // the outer differences never become null. sum_qty = sale − return + gift, for example
            // 10 − 2 + 1 = 9, and sum_amt = sale − return, for example 100 − 20 = 80. The class
            // join uses left(item_clsno, 2), so an item in class '0103' is reported under class
            // '01'. If no class has that two-character number, the name columns are null.
            string sql = @"
                select         cls.item_brand,
                               cls.item_brandname,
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
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt                                                        
                        FROM
                        ( SELECT                                                          
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,                                
                               t_bd_item_cls.item_clsno,
	                           t_bd_item_cls.item_clsname,
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                            
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                           
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt                                           
                          FROM t_rm_daysum 
                            left join t_bd_item_info on t_bd_item_info.item_no = t_rm_daysum.item_no
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,2)
                            left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand         
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no                                             
                            {0}
                               GROUP BY 
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,
                               t_bd_item_cls.item_clsno,
                               t_bd_item_cls.item_clsname                                  
                        ) cls";

            // Gathers AND-prefixed filter fragments to be placed after '1=1'.
            StringBuilder sb = new StringBuilder();

            // A condition applies only when its key is present and its trimmed text is non-empty.
            // GetParams applies the same test, so a filter added here needs its twin there.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }

            // Branch, item class and branch class filters use LIKE with a '%' that GetParams
            // appends, so '01' also matches '0101'.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }

            // Filters on the item's full class number, not the two-character code it is grouped
            // by. For example, '0103' keeps only rows in that class and its sub-codes, all of
            // which are reported under '01'.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            // Exact brand match when brand_one_level_6bit reads '1', a prefix LIKE otherwise.
            // GetParams reads the setting again, so both reads must agree.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var str_one = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (str_one == "1")
                {
                    sb.Append(" AND t_bd_item_info.item_brand = @item_brand");
                }
                else
                {
                    sb.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                }

            }

            // Uses the left-joined branch table, so rows with no branch match are excluded once
            // this filter is set.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }

            // The branch, class and brand permission fragments come from the base class and are
            // appended unchanged. GetParams supplies no parameters for them.
            string tempBranchWhere = GrantByBranch("t_rm_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(tempBranchWhere);

            // Permissions are checked on the item's full class number, not the two-character code
            // it is grouped by.
            string tempClassWhere = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(tempClassWhere);

            string tempBrandWhere = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sb.Append(tempBrandWhere);

            // With no fragments there is no WHERE and every day-summary row counts. '1=1' gives
            // fragments a clause they can follow with AND.
            string where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            // Places the WHERE text or an empty string into {0}.
            string resultSql = string.Format(sql, where);

            return resultSql;
        }

        /// <summary>
        /// 报表需要统计的列SQL语句(一律用小写)
        /// </summary>
        /// <returns>统计列SQL</returns>
        protected override string GetSumSqlString()
        {
            // The same nine aliases as the query and as the GetSumDictionary keys.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// 报表需要统计列的统计方式字典(一律用小写)
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Summing the per-row sum_qty and sum_amt gives the same result as deriving them from
            // the column totals, because each is a plain sum and difference of other columns.
            return new Dictionary<string, SumExpression>
            {
                { "sale_qty", new SumExpression("SUM(sale_qty)") },
                { "sale_amt", new SumExpression("SUM(sale_amt)") },
                { "ret_qty", new SumExpression("SUM(ret_qty)") },
                { "ret_amt", new SumExpression("SUM(ret_amt)") },
                { "giv_qty", new SumExpression("SUM(giv_qty)") },
                { "giv_amt", new SumExpression("SUM(giv_amt)") },
                { "pre_amt", new SumExpression("SUM(pre_amt)") },
                { "sum_qty", new SumExpression("SUM(sum_qty)") },
                { "sum_amt", new SumExpression("SUM(sum_amt)") }
            };
        }

        /// <summary>
        /// 报表数据分组字段
        /// </summary>
        /// <returns>分组字段列表</returns>
        protected override List<string> GetGroupByFields()
        {
            // Brand is the only grouping field; class rows sit under their brand, and rows with no
            // brand match share a null item_brand.
            return new List<string>() { "item_brand" };
        }

        /// <summary>
        /// 报表数据排序字段
        /// </summary>
        /// <returns>排序字段列表</returns>
        protected override List<string> GetOrderByFields()
        {
            // No explicit order fields; GetDefaultSort supplies item_brand.
            var order = new List<string>();

            return order;
        }

        /// <summary>
        /// 获取SQL参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>参数集合</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Built under the same tests as GetSqlString, one parameter for each placeholder it
            // added.
            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A null conversion leaves a 1900 lower bound; otherwise the given date and its
                // time of day are used as they are.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dtBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) dtBeginDate = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", dtBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // This far-future bound is used only when the value converts to null.
                DateTime dtEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                //如果日期是当天，则需要加上时间
                //如果日期不是当天，则将日期调整为日期+23:59:59
                if (endDate.HasValue)
                {
                    // Dates after today also take this branch when a time is passed in. Without a
                    // time, today's date gets the 23:59:59 extension instead. That extension is
                    // added to any time already present, so 10:00 becomes 09:59:59 the following
                    // day.
                    if (endDate.Value >= DateTime.Now.Date && time.HasValue)
                    {
                        dtEndDate = time.Value;
                    }
                    else
                    {
                        dtEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", dtEndDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed value plus '%', so '01' becomes '01%'.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Must mirror GetSqlString: the bare value for '=', the value plus '%' for LIKE.
                var str_one = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (str_one == "1")
                {
                    list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }

            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            // Empty when no condition is set.
            return list;
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Brand number, the field the rows are grouped on.
            return "item_brand";
        }
    }
}
