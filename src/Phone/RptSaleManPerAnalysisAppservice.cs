/*
 * Builds a salesperson performance report per branch from daily salesperson totals: net quantity,
 * sent quantity, net sales, profit and profit rate. These are joined with deduction and profit
 * totals from a deduction flow over the same dates. GetSqlString places every filter in slot {0},
 * inside the innermost query where alias a and t_bd_item_info exist. GetParams supplies
 * @beginDate, @endDate and the optional prefix patterns. The deduction side is not filtered by
 * {0}; it reaches only rows that match on salesperson and branch.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Text;
using System;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleManPerAnalysisAppservice : BasePhoneReportAppService<RptSaleManPerAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string exceSql = "";
            StringBuilder strWhere = new StringBuilder();
            var grantSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();

            // Inner rows take cost price cp from t_da_jxc_daysum for the same item and date at the
            // branch's first four characters, else the daily row's own cost_price, else 0.
            // cost_qty counts sent goods as well as net sales, so profit_amt is sales minus
            // cost_qty*cp. For example, sales 100, net qty 4, sent 1 and cp 12 give 100 - 60 = 40
            // and profit_rate 0.4, or 0 when sales are 0. dpfm_amt adds the flow's deduction and
            // profit, with nulls as 0. rate is deduction over sales: 5 over 100 gives 0.05.
            exceSql = @" 
SELECT  y.branch_no ,
        y.branch_name ,
        sale_man=y.sale_id ,
        y.sale_name ,
        y.sale_qty ,
        y.send_qty ,
        y.sale_money ,
        y.profit_amt,
        y.profit_rate,
        dpfm_amt = ISNULL(b.deduct_amt, 0) + ISNULL(b.profit_amt, 0) ,
        (CASE y.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / y.sale_money END) AS rate
FROM    ( 
                    select branch_no ,
                            branch_name ,
                            sale_id ,
                            sale_name ,
                            sale_qty = sum(sale_qty),
                            send_qty = sum(send_qty),
                            sale_money = sum(sale_money),
                            profit_amt = sum(sale_money) - sum(cost_qty * cp),
                            case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
                    from 
                    (
                            SELECT    f.branch_no ,
                            f.branch_name ,
                            saleman.sale_id ,
                            saleman.sale_name ,
                            a.oper_date,
                            t_bd_item_info.item_no,
                            t_bd_item_info.item_clsno,
                            t_bd_item_info.item_brand,
                            sale_qty = a.pos_qty - a.pos_ret_qty ,
                            send_qty=a.pos_send_qty ,
                            sale_money = a.pos_amt - a.pos_ret_amt,
                            cost_qty = a.pos_qty - a.pos_ret_qty + a.pos_send_qty,
                            case when m.cost_price is null then  isnull(a.cost_price,0) else  m.cost_price end as cp
                    FROM      t_da_saleman_daysum a with(nolock)
                            INNER JOIN t_bd_item_info with(nolock) ON t_bd_item_info.item_no = a.item_no
                            LEFT JOIN t_rm_saleman saleman with(nolock) ON saleman.sale_id = a.sale_id
                            LEFT JOIN t_bd_branch_info f with(nolock) ON a.branch_no = f.branch_no
                            left outer join t_da_jxc_daysum m with(nolock) on a.item_no = m.item_no 
                                                        and left(a.branch_no,4) =  m.branch_no
                                                        and a.oper_date = m.oper_date 
						where (1=1) 
								and a.oper_date >= @beginDate  AND a.oper_date <= @endDate 
								{0}
                )y                  
                WHERE 1=1  
            GROUP BY  branch_no ,
                    branch_name ,
                    sale_id ,
                    sale_name
        ) y
        LEFT JOIN ( SELECT  a.branch_no ,
                            a.sale_man ,
                            deduct_amt = SUM(a.deduct_amt),
                            profit_amt = SUM(a.profit_amt)
                    FROM    t_da_saleman_deduct_flow as a  with(nolock)
                            INNER JOIN t_bd_item_info with(nolock) ON t_bd_item_info.item_no = a.item_no
                        WHERE 1=1  
							AND a.oper_date >= @beginDate  
							AND a.oper_date <= @endDate 
                    GROUP BY a.branch_no ,
                            a.sale_man
                    ) b ON b.sale_man = y.sale_id
                            AND b.branch_no = y.branch_no  
                ";


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch filter compares only the first four characters of the branch code,
                // the same prefix used to find cost rows, so a condition longer than four
                // characters matches nothing.
                strWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The salesperson code is prefix-matched.
                strWhere.Append(" AND a.sale_id LIKE @sale_man ");
            }
            // GrantByBranch is given alias a because {0} sits where the daily salesperson rows are
            // aliased a; moving the slot elsewhere would break these references.
            string condPrice = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(condPrice);


            if (UsePriceDataAuthorization())
            {
                var type = EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Class;
                string ids;
                // The out argument overwrites type; types other than Brand or Class add no item
                // filter. ids is pasted into IN(...) as is, so it must already be a SQL-ready
                // list.
                bool granted = CheckDataGrant(currentOperId, out type, out ids);
                if (granted)
                {
                    if (type == EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // A setting value of "1" compares the full brand code; otherwise the
                        // brand's first two or first one characters must be among the ids.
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
                        // Class rights match the class code's first two or first one characters,
                        // so id 01 covers class 0105.
                        strWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", ids);
                    }
                }
                else
                {
                    // Without a grant, 1=2 yields an empty report.
                    strWhere.Append(" AND 1=2");
                }
            }
            // There is only one slot, so any other brace in the template would make string.Format
            // throw.
            var strSql = string.Format(exceSql, strWhere);
            return strSql;

        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {

            DateTime? curDate = DateTime.Now;
            var param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                var dbBeginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                    dbBeginTime = beginTime.Value;
                param.Add(new SqlParameter("@beginDate", dbBeginTime) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                var dbEndTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end at or after now is capped at the time captured at the start. A past
                    // bare date at midnight becomes 23:59:59 that day, so the <= comparison covers
                    // the whole day.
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
                // A trailing "%" makes a prefix pattern, matched against LEFT(a.branch_no,4).
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Size follows the value, so the whole code is kept before the "%".
                string saleMan = conditions["sale_man"].ToObject<string>().Trim() + "%";
                param.Add(new SqlParameter("@sale_man", saleMan) { SqlDbType = System.Data.SqlDbType.VarChar, Size = saleMan.Length });

            }

            return param;
        }

        /// <summary>
        /// Returns empty; the SQL has no ORDER BY of its own.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }

        public RptSaleManPerAnalysisAppservice()
        {
        }
    }
}
