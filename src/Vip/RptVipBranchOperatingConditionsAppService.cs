/*
 * Builds a monthly per-branch report that sets each branch's sales and count of new VIP records
 * against the month before. GetParams turns the request conditions into SQL parameters.
 * GetSqlString writes the query that uses those parameter names, so the two must agree. Both add
 * the branch filter under the same test on "branchNo", which keeps @branch_no and its references
 * in step. GetSumSqlString gives the expressions for the totals row, and GetDefaultSort gives the
 * default ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipBranchOperatingConditionsAppService : BaseReportAppService<RptVipBranchOperatingConditionsDTO>
    {
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                // The trailing "%" turns the trimmed value into a prefix pattern for LIKE, so " 01
                // " becomes "01%" and matches every branch number that starts with 01.
                parameters.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }            

            if (conditions.ContainsKey("dateMonth") && !string.IsNullOrWhiteSpace(conditions["dateMonth"].ToObject<string>()))
            {
                string commonDateMonth = conditions["dateMonth"].ToObject<string>().Trim();

                // The value must be in "yyyy-MM" form, with the year at characters 0–3 and the
                // month at 5–6; a shorter string makes Substring throw.
                int year = SIString.TryInt(commonDateMonth.Substring(0, 4));
                int month = SIString.TryInt(commonDateMonth.Substring(5, 2));
                int last_year = 0;
                int last_month = 0;
                // January wraps back a year: month 1 of year N gives last month 12 of year N-1;
                // any other month just subtracts one.
                if (month == 1)
                {
                    last_month = 12;
                    last_year = year - 1;
                }
                else
                {
                    last_month = month - 1;
                    last_year = year;
                }
                

                parameters.Add(new SqlParameter("@dateMonth", commonDateMonth));
                // The month is padded to two digits, so month 3 becomes "03". This makes the text
                // match convert(varchar(7),oper_date,120), which yields "yyyy-MM".
                parameters.Add(new SqlParameter("@last_dateMonth", string.Format("{0}-{1}", last_year, last_month.ToString().PadLeft(2, '0'))));
            }
            else
            {
                // With no month given, the report uses the current month and the one before, both
                // from the local date.
                parameters.Add(new SqlParameter("@dateMonth", DateTime.Today.ToString("yyyy-MM")));
                parameters.Add(new SqlParameter("@last_dateMonth", DateTime.Today.AddMonths(-1).ToString("yyyy-MM")));
            }
           
            return parameters;
        }

        /// 获取SQL查询语句
        protected override String GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only branches with four-character numbers are listed. Each joined subquery groups
            // rows by the first four characters of branch_no, so sub-branches roll up to their
            // parent. Sell_way 'B' subtracts sale_money, 'C' adds nothing, and any other value
            // adds it. A growth rate is 0 when last month's figure is missing or zero, which
            // avoids dividing by zero. The VIP count is cast to decimal so the division isn't
            // integer division. {0} lands in every subquery and {1} in the outer WHERE.
            string sqlString = @"select 
	                            t.branch_no,t.branch_name,
	                            isnull(a.sale_amt,0) as sale_amt,isnull(b.sale_amt,0) as last_sale_amt,
	                            case when isnull(b.sale_amt,0)=0 then 0.0 else (isnull(a.sale_amt,0)-isnull(b.sale_amt,0))/isnull(b.sale_amt,0) end as sale_growth_rate,
	                            isnull(c.new_vip_num,0) as new_vip_num,isnull(d.new_vip_num,0) as last_new_vip_num,
	                            case when isnull(d.new_vip_num,0)=0 then 0.0 else (isnull(c.new_vip_num,0)-isnull(d.new_vip_num,0))/convert(decimal(16,4),isnull(d.new_vip_num,0)) end as vip_num_growth_rate
                            from t_bd_branch_info t with(nolock)
                            left join (
	                            select left(branch_no,4) as branch_no, SUM(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_amt
	                            from t_rm_saleflow with(nolock)
	                            where convert(varchar(7),oper_date,120) =  @dateMonth {0}
	                            group by left(branch_no,4)
                            ) a on t.branch_no = a.branch_no
                            left join (
	                            select left(branch_no,4) as branch_no,SUM(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_amt
	                            from t_rm_saleflow with(nolock)
	                            where convert(varchar(7),oper_date,120) =  @last_dateMonth {0}
	                            group by left(branch_no,4)
                            ) b on t.branch_no = b.branch_no
                            left join (
	                            select left(branch_no,4) as branch_no,COUNT(1) as new_vip_num from t_rm_vip_info with(nolock)
	                            where convert(varchar(7),oper_date,120) =  @dateMonth {0}
	                            group by left(branch_no,4)
                            ) c on t.branch_no = c.branch_no
                            left join (
	                            select left(branch_no,4) as branch_no,COUNT(1) as new_vip_num from t_rm_vip_info with(nolock)
	                            where convert(varchar(7),oper_date,120) = @last_dateMonth {0}
	                            group by left(branch_no,4)
                            ) d on t.branch_no = d.branch_no
                            where len(t.branch_no)=4 {1}";


            //查询条件构造
            StringBuilder whereString = new StringBuilder();
            // whereString filters the subqueries, which use a bare branch_no, while whereString1
            // filters the outer query through alias t.
            StringBuilder whereString1 = new StringBuilder();

            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                whereString.Append(" and branch_no like @branch_no ");
                whereString1.Append(" and t.branch_no like @branch_no ");
            }

            //查询条件处理
            if (currentOperId != "1001")
            {
                //分公司登陆
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // Any operator id other than "1001" is restricted. A login on a branch other
                    // than "0000", or an area login on "0000", only sees the branches that
                    // GetGrantBranch returns.
                    string tmpBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                    if (!string.IsNullOrEmpty(tmpBranchNo))
                    {
                        // For trade type "1", the result is the branches whose branch_header
                        // equals the granted value, plus that branch itself when its trade_type is
                        // '1'; otherwise the value is placed straight into an IN list.
                        if (currentBranchTradeType == "1")
                        {
                            whereString1.Append(" AND t.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + tmpBranchNo + " or (trade_type = '1' and branch_no =" + tmpBranchNo + ") )");
                        }
                        else
                        {
                            whereString1.Append(" AND t.branch_no IN(" + tmpBranchNo + ")");
                        }
                    }
                    else
                    {
                        // An empty grant adds an always-false condition, so the report returns no
                        // rows.
                        whereString1.Append(" AND 1=2");
                    }
                }
                else//总公司登陆时，在查所有数据时，排除加盟店的数据
                {
                    whereString1.Append(" AND t.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' or trade_type='1')");

                }
            }

            // Placeholder {0} gets the subquery filter and {1} the outer filter.
            return string.Format(sqlString, whereString.ToString(),whereString1.ToString());
        }

        /// 获取统计查询语句
        protected override String GetSumSqlString()
        {
            // The totals row works out its rates from the summed amounts instead of adding up the
            // per-row rates, with the same zero guard. For example, sums of 150 against 100 give
            // 0.5.
            return @"sum(sale_amt) as sale_amt,
                    sum(last_sale_amt) as last_sale_amt,
                    case when isnull(sum(last_sale_amt),0)=0 then 0.0 else (isnull(sum(sale_amt),0)-isnull(sum(last_sale_amt),0))/isnull(sum(last_sale_amt),0) end as sale_growth_rate,
                    sum(new_vip_num) as new_vip_num,
                    sum(last_new_vip_num) as last_new_vip_num,
                    case when isnull(sum(last_new_vip_num),0)=0 then 0.0 else (isnull(sum(new_vip_num),0)-isnull(sum(last_new_vip_num),0))/convert(decimal(16,4),isnull(sum(last_new_vip_num),0)) end as vip_num_growth_rate";
        }

        /// 获取默认排序参数
        protected override String GetDefaultSort()
        {
            return "branch_no";
        }
    }

    /// <summary>
    /// The property names match the query's column aliases. The two VIP counts are Int32 because
    /// they come from COUNT.
    /// </summary>
    public class RptVipBranchOperatingConditionsDTO : BaseReportDTO
    {
        public string branch_no {get; set;}
        public string branch_name { get; set; }
        public decimal last_sale_amt { get; set; }
        public decimal sale_amt { get; set; }
        public decimal sale_growth_rate { get; set; }

        public Int32 last_new_vip_num { get; set; }

        public Int32 new_vip_num { get; set; }
        public decimal vip_num_growth_rate { get; set; }
    }
}
