/*
 * Builds the SQL text and parameters for a per-branch sales report, where each row gives a
 * branch's net sales quantity, its net sales amount and that amount's share of the total over all
 * returned branches. GetSqlString fills two slots in a fixed template: {0} takes the ORDER BY
 * clause and {1} takes extra WHERE filters built from the branch condition and the operator's
 * branch grants. GetParams supplies the values the text refers to, so the two must agree on names:
 * @beginDate and @endDate are added only when their conditions are present, while @branch_no is
 * always added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;


using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;


using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// One report row; sale_qty is filled from the query's sale_cnt column, and sale_rate is this
    /// branch's sale_amt divided by the summed sale_amt of every row the same filters return.
    /// </summary>
    public class RptBranchSaleOldDTO : BasePhoneReportDTO
    {
        #region Model
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 销售量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 销售金额百分比
        /// </summary>
        public decimal? sale_rate { get; set; }
        #endregion Model
    }

    /// <summary>
    /// 门店经营日报-董事长各门店销售
    /// </summary>
    public class RptBranchSaleOldAppservice : BasePhoneReportAppService<RptBranchSaleOldDTO>
    {

        /// <summary>
        /// 返回查询的sql语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string where = "";
            StringBuilder sb_where = new StringBuilder();
            StringBuilder sb_order = new StringBuilder();
            StringBuilder query = new StringBuilder();
            OperGrantService grantService = new OperGrantService();

            // The grouped subquery appears twice: once as x for the per-branch rows, and once
            // inside the sale_rate scalar subquery, where its sale_amt values are summed. Both
            // copies receive the same {1} filter, so shares are relative to the filtered set; for
            // example, branches with 300 and 700 get 0.3 and 0.7. Net quantity adds pos_send_qty,
            // while net amount does not, and rows whose six sale columns are all zero are dropped
            // before grouping.
            query.Append(@"        
      SELECT x.branch_name,sale_cnt AS sale_qty,sale_amt,sale_amt/(SELECT SUM(y.sale_amt) FROM (
       SELECT a.branch_no,C.branch_name,
                                sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) as sale_cnt,
                                sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ) as sale_amt,
                                isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                            isnull(sum(A.avg_profit_amt),0) as avg_profit_amt,
                                (ISNULL(SUM(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)),0)- ISNULL(SUM((isnull(A.so_qty,0)+isnull(A.pos_qty,0)-isnull(A.pos_ret_qty,0)+isnull(A.pos_send_qty,0))*cost_price),0)) as profit_amt,
                                CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                                isnull(sum(A.avg_profit_amt),0)/ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate
                        FROM t_da_jxc_daysum A with(nolock) 
                        INNER join t_bd_branch_info C with(nolock) on 
                       (A.oper_date >= @beginDate and A.oper_date <= @endDate) and 
                        a.branch_no = C.branch_no  
                        INNER join t_bd_item_info B with(nolock) on B.item_no = a.item_no 
                        WHERE not (A.pos_qty = 0 and pos_amt = 0 and pos_ret_qty = 0 and pos_send_qty = 0 and so_qty = 0 and so_amt = 0 )  
	                       and (A.oper_date >= @beginDate and A.oper_date <= @endDate) 
	                    {1}
                        GROUP BY A.branch_no,C.branch_name 
                        ) y) AS sale_rate FROM (
       SELECT a.branch_no,C.branch_name,
                                sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)) as sale_cnt,
                                sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ) as sale_amt,
                                isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
                            isnull(sum(A.avg_profit_amt),0) as avg_profit_amt,
                                (ISNULL(SUM(isnull(A.so_amt,0) + isnull(A.pos_amt,0) - isnull(A.pos_ret_amt,0)),0)- ISNULL(SUM((isnull(A.so_qty,0)+isnull(A.pos_qty,0)-isnull(A.pos_ret_qty,0)+isnull(A.pos_send_qty,0))*cost_price),0)) as profit_amt,
                                CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
                                isnull(sum(A.avg_profit_amt),0)/ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate
                        FROM t_da_jxc_daysum A with(nolock) 
                        INNER join t_bd_branch_info C with(nolock) on 
                        (A.oper_date >= @beginDate and A.oper_date <= @endDate) and 
                        a.branch_no = C.branch_no  
                        INNER join t_bd_item_info B with(nolock) on B.item_no = a.item_no 
                        WHERE not (A.pos_qty = 0 and pos_amt = 0 and pos_ret_qty = 0 and pos_send_qty = 0 and so_qty = 0 and so_amt = 0 )  
	                       and (A.oper_date >= @beginDate and A.oper_date <= @endDate) 
	                       {1}
                        GROUP BY A.branch_no,C.branch_name 
                        ) AS x   
{0}
");
            #region 查询条件

            // Matches on the first four characters of the branch code; GetParams turns the trimmed
            // input into a prefix pattern, so input 01 becomes 01% and matches any branch whose
            // code starts with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb_where.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no ");
            }       
            #endregion
            #region 查询排序

            // Only the value sale_qty sorts by quantity; any other value, or none, sorts by
            // sale_amt, always descending. The column name written is a fixed literal, never the
            // supplied text.
            if (conditions.ContainsKey("sortField") && !string.IsNullOrEmpty(conditions["sortField"].ToObject<string>().Trim()))
            {
                string sort = conditions["sortField"].ToObject<string>().Trim();
                if (sort == "sale_qty")
                {
                    sb_order.AppendFormat("order by {0} desc ", "sale_qty");
                }
                else
                {
                    sb_order.AppendFormat("order by {0} desc ", "sale_amt");
                }
            }
            else
            {
                sb_order.AppendFormat("order by {0} desc ", "sale_amt");
            }
            #endregion
            //按门店权限查询
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no grant filter at all; every other operator falls into one of
            // the three branch cases below.
            if (currentOperId != "1001")
            {
                // In each case an empty grant string appends AND 1=2, which makes the report
                // return no rows instead of leaving it unrestricted.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // IsBranchHeader chooses between taking every branch whose branch_header
                        // equals the grant value (plus the trade_type 1 branch with that number)
                        // and taking just that one branch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb_where.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sb_where.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else sb_where.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    // With branch 0000 and an area login, grantBranch is placed inside IN(...), so
                    // it has to be a list SQL accepts. Operators without the super grant flag also
                    // lose branches whose trade_type is 1.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sb_where.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        if (!grantService.SuperGrant_flag(currentOperId))
                        {
                            sb_where.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                        }
                    }
                    else sb_where.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // Without an area login, the grant string only has to be non-empty and is not
                    // used in the filter itself. Operators without the super grant flag are
                    // limited to branches whose branch_header is 0000 and whose trade_type is not
                    // 1.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (!grantService.SuperGrant_flag(currentOperId))
                        {
                            sb_where.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else sb_where.Append(" AND 1=2");
                }

            }


            where = string.Format(query.ToString(), sb_order, sb_where);
            // The template is filled positionally, with the ORDER BY in {0} and the filters in
            // {1}, so any other brace added to the template would break string.Format.
            return where;
        }

        /// <summary>
        /// 返回查询的参数
        /// </summary>
        protected override System.Collections.Generic.List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Captured once and used as the upper bound for the end date.
            DateTime? now = DateTime.Now;
            var plist = new System.Collections.Generic.List<System.Data.SqlClient.SqlParameter>();

            if (conditions.ContainsKey("flag") && !string.IsNullOrEmpty(conditions["flag"].ToObject<string>().Trim()))
            {
                plist.Add(new SqlParameter("@flag", conditions["flag"].ToObject<string>().Trim() ?? ""));
            }

            DateTime? date;

            // A token that converts to null falls back to the beginning of 1900, so the lower
            // bound becomes effectively open.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                date = conditions["beginDate"].ToObject<DateTime?>();
                var stime = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
                if (date != null)
                    stime = date.Value;
                plist.Add(new SqlParameter("@beginDate", stime) { SqlDbType = SqlDbType.DateTime });
            }

            // A null end date falls back to the start of year 9999, so the upper bound becomes
            // effectively open.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                date = conditions["endDate"].ToObject<DateTime?>();
                var etime = new System.DateTime(9999, 1, 1, 0, 0, 0, 0);

                if (date != null)
                {
                    // An end date at or after the current moment is replaced by the time captured
                    // above, so the range never runs into the future.
                    if (System.DateTime.Compare(date.Value, DateTime.Now) >= 0 && now != null)
                    {//如果日期大于等于当前时间，则日期等于当前时间 
                        etime = now.Value;
                    }
                    else
                    {
                        DateTime newDate = date.Value;
                        // A value that carries a time of day is used as given. A bare date, held
                        // at midnight, is extended to 23:59:59 of that day, so the whole day falls
                        // within the <= comparison.
                        if (newDate.TimeOfDay.Ticks > 0)
                        {
                            etime = date.Value;//如果包含时分秒，则直接以该时间为条件
                        }
                        else
                        {
                            newDate = date.Value;
                            newDate = newDate.AddHours(23); //将日期加上23小时
                            newDate = newDate.AddMinutes(59);//将日期加上59分钟
                            etime = newDate.AddSeconds(59);//将日期加上59秒

                        }
                    }
                }
                plist.Add(new SqlParameter("@endDate", etime) { SqlDbType = SqlDbType.DateTime });
            }

            #region 其他参数
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Size 8 limits the value to eight characters including the trailing %. When no
                // branch is given, the lone % below matches any code, so the prefix filter never
                // removes rows.
                plist.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            else {
                plist.Add(new SqlParameter("@branch_no", "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                plist.Add(new SqlParameter("@search", '%' + conditions["search"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }
            #endregion

            return plist;
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            // No default sort field is given here; the order of the rows comes from the ORDER BY
            // that GetSqlString places in {0}.
            return string.Empty;
        }

    }



}
