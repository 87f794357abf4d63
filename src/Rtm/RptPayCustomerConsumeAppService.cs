/*
 * Summarises consumption per branch over a date range: signed sale and discount totals from the
 * sale flow, payment totals from the pay flow, a count of sale transactions and the average paid
 * per transaction. GetSqlString builds the query and appends a branch restriction chosen from the
 * logged-in operator and branch. GetParams supplies the @date_from, @date_to and @branch_no values
 * the query always references, and the base service takes the default sort and the totals columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptPayCustomerConsumeAppService : BaseReportAppService<RptPayCustomerConsumeDTO>
    {
        /// <summary>
        /// Ends the query with "where 1=1" so that the chosen branch restriction can follow as an
        /// AND clause.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder qrysql = new StringBuilder();
            // Subquery a totals list price times quantity and discounts per branch and flow_no,
            // positive for sell_way A or C and negative for B or D; b splits each flow's payments
            // into pay_way SHP, 10 and CHG, added to the discount, and all others as pay_amount,
            // while pay_amount_10 leaves out only SHP; c joins branch info on the first four
            // characters of branch_no; d gives 1 per flow_no with an A or C line, so pos_qty
            // counts sales. avg_price divides pay_amount_10 by pos_qty, 300 / 4 = 75, and NULLIF
            // returns NULL for a zero count.
            qrysql.Append(@"
	SELECT *,(ab.pay_amount_10/NULLIF(ab.pos_qty,0)) avg_price FROM
	(SELECT c.branch_no,
	c.branch_name,
	SUM(a.sale_amount) AS sale_amount,
	SUM(a.pref_amt+b.pref_amt) AS prefer_amount,
	SUM(b.pay_amount) as pay_amount,
	SUM(isnull(d.num,0)) AS pos_qty,
	sum(b.pay_amount_10) as pay_amount_10
	FROM (SELECT branch_no,flow_no,SUM(case when sell_way='A' or sell_way='C' then (source_price*sale_qnty) when sell_way='B' or sell_way='D' then -(source_price*sale_qnty) else 0 end) AS sale_amount,
	SUM(case when sell_way='A' or sell_way='C' then pref_amt when sell_way='B' or sell_way='D' then -pref_amt else 0 end) AS pref_amt from dbo.t_rm_saleflow with(nolock)
WHERE oper_date BETWEEN @date_from AND @date_to and branch_no LIKE @branch_no GROUP BY branch_no,flow_no) a 
left join (SELECT flow_no,
SUM(case when sell_way='A' or sell_way='C' then (CASE WHEN pay_way= 'SHP' or pay_way='10' or pay_way='CHG' THEN pay_amount ELSE 0 END) when sell_way='B' or sell_way='D' then -(CASE WHEN pay_way= 'SHP' or pay_way='10' or pay_way='CHG' THEN pay_amount ELSE 0 END) else 0 end) pref_amt,
SUM(case when sell_way='A' or sell_way='C' then (CASE WHEN pay_way= 'SHP' or pay_way='10' or pay_way='CHG' THEN 0 ELSE pay_amount END) when sell_way='B' or sell_way='D' then -(CASE WHEN pay_way= 'SHP' or pay_way='10' or pay_way='CHG' THEN 0 ELSE pay_amount END) else 0 end) pay_amount,
SUM(case when sell_way='A' or sell_way='C' then (CASE WHEN pay_way= 'SHP' THEN 0 ELSE pay_amount END) when sell_way='B' or sell_way='D' then -(CASE WHEN pay_way= 'SHP' THEN 0 ELSE pay_amount END) else 0 end) pay_amount_10 
FROM dbo.t_rm_payflow with(nolock) 
WHERE oper_date BETWEEN @date_from AND @date_to and branch_no LIKE @branch_no GROUP BY flow_no) b 
on a.flow_no=b.flow_no
left join dbo.t_bd_branch_info c with(nolock)
on c.branch_no=LEFT(a.branch_no,4)
left join (select LEFT(branch_no,4) as branch_no,flow_no,1 as num from dbo.t_rm_saleflow with(nolock) where branch_no LIKE @branch_no 
	and (sell_way='A' or sell_way='C') and oper_date BETWEEN @date_from AND @date_to group by LEFT(branch_no,4),flow_no) d
on d.branch_no=LEFT(c.branch_no,4) and d.flow_no=a.flow_no
GROUP BY c.branch_no,c.branch_name) ab where 1=1 
");

            // The granted-branch list is only used for area logins, where it is placed verbatim
            // inside IN(...).
            string branchNoStr = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator id 1001 gets no branch restriction at all.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    qrysql.Append(" AND left(ab.branch_no,4) IN(" + branchNoStr + ") ");
                }
                else
                {
                    //一般门店
                    if (currentBranchNo == "0000")
                    {
                        qrysql.Append("  and left(ab.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='0000')  ");
                    }
                    else
                    {
                        // Quotes are doubled because this value is concatenated into quoted SQL
                        // literals below instead of being passed as a parameter; null becomes an
                        // empty string.
                        string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                        //是不是片区领导，取自己管理的分店
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees the branches it heads, plus itself when its own
                            // trade_type is '1'.
                            qrysql.Append(" and left(ab.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            // Any other branch sees only rows whose first four characters equal
                            // its own number.
                            qrysql.Append(" and left(ab.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }
                }
            }
            return qrysql.ToString();
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// avg_price and pay_amount_10 are left out of the totals row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_amount) AS sale_amount,SUM(prefer_amount) AS prefer_amount,SUM(pay_amount) AS pay_amount,SUM(pos_qty) AS pos_qty";
        }

        /// <summary>
        /// A missing or null beginDate or endDate keeps a far-past or far-future bound, so an empty
        /// condition set covers every date; all three parameters are always added because the query
        /// always uses them.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime date_from = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime date_to = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? tempLocal;
            if (conditions.ContainsKey("beginDate"))
            {
                tempLocal = conditions["beginDate"].ToObject<DateTime?>();
                if (tempLocal.HasValue)
                    date_from = tempLocal.Value;
            }
            parameters.Add(new SqlParameter("@date_from", date_from));

            if (conditions.ContainsKey("endDate"))
            {
                tempLocal = conditions["endDate"].ToObject<DateTime?>();
                if (tempLocal.HasValue)
                    date_to = tempLocal.Value;
            }
            parameters.Add(new SqlParameter("@date_to", date_to));

            // The SQL always references @branch_no; if this key is absent it matches every
            // branch.
            if (conditions.ContainsKey("branch_no"))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                parameters.Add(new SqlParameter("@branch_no", "%"));
            }

            return parameters;
        }
    }

    public class RptPayCustomerConsumeDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public decimal? sale_amount { get; set; }

        public decimal? prefer_amount { get; set; }

        public decimal? pay_amount { get; set; }

        public int pos_qty { get; set; }

        public decimal? avg_price { get; set; }
    }
}
