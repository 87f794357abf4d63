/*
 * Builds the SQL and parameters for a report that sums net retail quantity, net sales amount and
 * profit per top-level item class. Each item's class is rolled up to the first two characters of
 * its class code. GetSqlString fills three slots of one template: extra WHERE filters, the ORDER
 * BY, and a class filter tied onto the class join. GetParams supplies the matching @ values from
 * the same conditions dictionary. Both methods test the same keys in the same way, so each
 * filter's SQL text has its parameter; changing one check without the other leaves an undeclared
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleAnalysisForBigClassAppservice : BasePhoneReportAppService<RptSaleAnalysisForBigClassDTO>
    {
        /// <summary>
        /// Returns the finished SQL text. User-entered filters go in as @ parameters. The ids from
        /// CheckDataGrant are pasted into IN(...) as they are, so they must already be a SQL-ready
        /// list.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string exceSql = "";
            StringBuilder strWhere = new StringBuilder();
            StringBuilder strOrderBy = new StringBuilder();
            StringBuilder strWhereOther = new StringBuilder();
            StringBuilder strHaving = new StringBuilder();
            var grantSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();


            // Slot {0} adds WHERE filters, {1} the ORDER BY after GROUP BY, and {2} extra
            // conditions on the class join's ON clause. Because that join is inner, a condition
            // there drops rows just as WHERE would. Quantities and amounts are net of returns,
            // with nulls as 0: pos_qty 10 and pos_ret_qty 2 give sale_qty 8. The template must
            // hold no other braces, since string.Format reads them as slots.
            exceSql = @" SELECT c.item_clsno,
                                c.item_clsname,                              
                                isnull(sum(isnull(t_da_jxc_daysum.pos_qty,0)- isnull(t_da_jxc_daysum.pos_ret_qty,0)),0) as sale_qty,
                                isnull(sum(isnull(t_da_jxc_daysum.pos_amt,0)- isnull(t_da_jxc_daysum.pos_ret_amt,0)),0) as sale_amt,
                                isnull(sum(t_da_jxc_daysum.avg_profit_amt),0) AS profit_amt                            
                                FROM t_da_jxc_daysum with(nolock)  
                                inner join t_bd_item_info with(nolock) on t_da_jxc_daysum.item_no = t_bd_item_info.item_no
                                inner join t_bd_branch_info with(nolock) on t_bd_branch_info.branch_no = t_da_jxc_daysum.branch_no  
                                inner join t_bd_item_cls c with(nolock) on c.item_clsno = LEFT(t_bd_item_info.item_clsno,2) {2}
                                WHERE 1=1 {0}
                                GROUP BY c.item_clsno,c.item_clsname {1}";


            // Sorting is always descending. An orderBy of "sale_qty" sorts by quantity; any other
            // value, a blank one or no key sorts by sales amount.
            if (conditions.ContainsKey("orderBy") && !string.IsNullOrEmpty(conditions["orderBy"].ToObject<string>().Trim()))
            {
                var orderBy = conditions["orderBy"].ToObject<string>().Trim();
                if (orderBy == "sale_qty")
                {
                    strOrderBy.AppendFormat("order by {0} desc ", " sale_qty");
                }
                else
                {
                    strOrderBy.AppendFormat("order by {0} desc ", " sale_amt");
                }
            }
            else
            {
                strOrderBy.AppendFormat("order by {0} desc ", " sale_amt");
            }



            // Prefix match on branch code; GetParams appends the "%" that makes it a prefix
            // pattern.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_da_jxc_daysum.branch_no LIKE @branch_no ");
            }


            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // datediff by day ignores the time of day, so a begin time of 15:00 still includes
                // that whole day. The end check below likewise includes all of the end day.
                strWhere.Append(" AND datediff(d, @beginDate,t_da_jxc_daysum.oper_date)>=0 ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND  datediff(d, t_da_jxc_daysum.oper_date,@endDate)>= 0  ");
            }

            if (conditions.ContainsKey("cls_no") && !string.IsNullOrEmpty(conditions["cls_no"].ToObject<string>().Trim()))
            {
                // Matches the text anywhere in either the class code or the class name; GetParams
                // wraps it in "%" on both sides.
                strWhereOther.Append(" AND (  c.item_clsno LIKE @cls_no or c.item_clsname  LIKE @cls_no )  ");
            }

            // The branch-rights condition from GrantByBranch is applied to
            // t_da_jxc_daysum.branch_no and appended as returned.
            string condPrice = GrantByBranch("t_da_jxc_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(condPrice);

            if (UsePriceDataAuthorization())
            {
                var type = EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Class;
                string ids;
                // type starts as Class, but the out argument overwrites it. A type other than
                // Brand or Class adds no item filter.
                bool granted = CheckDataGrant(currentOperId, out type, out ids);
                if (granted)
                {
                    if (type == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // A setting value of "1" compares the full brand code. Any other value,
                        // including the "0" default, matches the brand's first two or first one
                        // characters, so a granted id "A" covers brand "A12".
                        var item_brand_len = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (item_brand_len == "1")
                        {
                            strWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", ids);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", ids);
                        }
                    }
                    else if (type == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Class)
                    {
                        // Matches the class code's first two or first one characters against the
                        // granted ids, so id 01 covers class 0105.
                        strWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", ids);
                    }
                }
                else
                {
                    // No grant means no rows, since 1=2 is never true.
                    strWhere.Append(" AND 1=2");
                }
            }
            // Argument order must match the slots: strWhere to {0}, strOrderBy to {1},
            // strWhereOther to {2}.
            var strSql = string.Format(exceSql, strWhere, strOrderBy, strWhereOther);

            return strSql;
        }

        /// <summary>
        /// Builds parameters for the same keys GetSqlString tests; dates are sent as SQL DateTime.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
           DateTime? curDate = DateTime.Now;
           var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@flag", "前台零售"));//查询参数需传入“前台零售”
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                var dbBeginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                // If the token converts to null, the fixed early default keeps the begin bound
                // open.
                if (beginTime.HasValue)
                    dbBeginTime = beginTime.Value;
                param.Add(new SqlParameter("@beginDate", dbBeginTime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // An end token that converts to null keeps this far-future default, leaving the
                // range open-ended.
                var dbEndTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end at or after the current moment is capped at the time captured when
                    // the method started. A past end keeps its own time of day, and a bare date at
                    // midnight is stretched to 23:59:59 of that day.
                    if (DateTime.Compare(endTime.Value, DateTime.Now) >= 0 && curDate != null)
                    {
                        dbEndTime = curDate.Value;
                    }
                    else
                    {
                        if (endTime.Value.TimeOfDay.Ticks > 0)
                            dbEndTime = endTime.Value;
                        else
                            dbEndTime = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", dbEndTime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing "%" turns the branch into a prefix pattern.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                // With no branch given, the pattern is "%" alone, which matches any branch code.
                param.Add(new SqlParameter("@branch_no", "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }

            if (conditions.ContainsKey("cls_no") && !string.IsNullOrEmpty(conditions["cls_no"].ToObject<string>().Trim()))
            {
                // Wrapped in "%" on both sides for a contains match.
                param.Add(new SqlParameter("@cls_no", '%' + conditions["cls_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }



            return param;
        }

        /// <summary>
        /// Returns empty; this report's order comes from the ORDER BY placed in slot {1}.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

        public RptSaleAnalysisForBigClassAppservice()
        {
        }
    }
}
