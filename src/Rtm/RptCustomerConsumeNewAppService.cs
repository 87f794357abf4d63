/*
 * Builds a per-branch consumption report from rows that the stored procedure pr_custom_payanalysis
 * writes into t_custom_payanalysis. GetSPParams and GetSPSqlString describe a run of that
 * procedure, and CreateData runs it directly with values the caller supplies. GetSqlString and
 * GetParams build the SELECT over branches and its parameters, and the two must agree on the names
 * @beginDate, @endDate and @branch_no. Date and branch settings come from the same JSON condition
 * keys in every method. RptCustomerConsumeNewDTO holds one result row per branch.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptCustomerConsumeNewAppService: BaseReportAppService<RptCustomerConsumeNewDTO>
    {
        /// <summary>
        /// Parameters for the procedure run. Begin and end start at far-past and far-future
        /// defaults, so an absent or blank date leaves that side of the range open.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> ls_params = new List<SqlParameter>();
            System.DateTime l_beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
            System.DateTime l_endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);
            System.DateTime? l_tempDateTime;
           
            // A blank string counts as absent, so the open default stays in place.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                l_tempDateTime = conditions["beginDate"].ToObject<System.DateTime?>();
                if (l_tempDateTime != null) l_beginDate = l_tempDateTime ?? new System.DateTime(1900, 1, 1, 0, 0, 0);
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                l_tempDateTime = conditions["endDate"].ToObject<System.DateTime?>();
                if (l_tempDateTime != null)
                {
                    System.DateTime l_selectedDate = l_tempDateTime ?? new System.DateTime(9999, 1, 1, 0, 0, 0);
                    System.DateTime l_currentDateTime = DateTime.Now;
                    // When the chosen end day is today or later and a time was passed in, that
                    // time becomes the cutoff instead of the end of the chosen day.
                    if ((DateTime.Compare(l_selectedDate, l_currentDateTime.Date) >= 0) && time != null)
                    {
                        l_endDate = time ?? new System.DateTime(9999, 1, 1, 0, 0, 0);
                    }
                    else
                    {
                        // Otherwise the end is stretched to the last second of the chosen day:
                        // 00:00:00 plus 23 h, 59 min and 59 s gives 23:59:59, so rows stamped at
                        // any time that day fall inside the range.
                        l_endDate = l_tempDateTime.Value;
                        l_endDate = l_endDate.AddHours(23);
                        l_endDate = l_endDate.AddMinutes(59);
                        l_endDate = l_endDate.AddSeconds(59);
                    }
                }
            }
            ls_params.Add(new SqlParameter("@beginDate", l_beginDate));
            ls_params.Add(new SqlParameter("@endDate", l_endDate));
            // The branch filter is a prefix match, so input 0101 becomes 0101% and matches every
            // code that begins with it. Unlike the dates, this key is used whenever it is present,
            // and a blank value becomes % on its own.
            if (conditions.ContainsKey("branch_no"))
            {
                ls_params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }

            return ls_params;
        }

        protected override string GetSPSqlString()
        {
            // The arguments are positional, so their order must stay the same as the procedure's
            // parameter order.
            string l_sql = "exec pr_custom_payanalysis @beginDate,@endDate,@branch_no  ";
            return l_sql;
        }

        /// <summary>
        /// Runs the procedure at once with the given values. Unlike GetSPParams, it adds no
        /// wildcard to branch_no and no end-of-day time to endDate, so callers must pass both
        /// ready-made.
        /// </summary>
        public void CreateData(System.DateTime beginDate,System.DateTime endDate,string branch_no)
        {
            List<SqlParameter> ls_params = new List<SqlParameter>();
            ls_params.Add(new SqlParameter("@beginDate", beginDate));
            ls_params.Add(new SqlParameter("@endDate", endDate));
            ls_params.Add(new SqlParameter("@branch_no",branch_no));

            Repository.Database.ExecuteSqlCommand(" exec pr_custom_payanalysis @beginDate,@endDate,@branch_no ", ls_params.ToArray());
        }
        /// <summary>
        /// Lists every branch that has a four-character code and is not closed, left-joined to the
        /// analysis rows and summed per branch, so a branch without rows still gets a row of zeros.
        /// {0} takes the WHERE filters, {1} the date filters inside the join, and {2} the HAVING
        /// clause.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            // create_date, begin_date and end_date are scalar subqueries over the whole table,
            // taken from the latest procedure run, so they are the same on every row. avg_price
            // divides summed pay_amount_10 by summed pos_qty, so 500 over 20 gives 25; it is 0
            // when the quantity sum is 0 or the branch has no rows.
            sb.Append(@"    SELECT a.branch_no,a.branch_name ,  
  create_date =(select max(create_date) FROM [t_custom_payanalysis] with(nolock) ),
  begin_date=(select TOP 1 begin_date FROM [t_custom_payanalysis] with(nolock) ORDER BY create_date desc),
  end_date=(select TOP 1 end_date FROM [t_custom_payanalysis] with(nolock) ORDER BY create_date desc),
 ISNULL(SUM(sale_amount),0) sale_amount,ISNULL(SUM(prefer_amount),0)prefer_amount,ISNULL(SUM(pay_amount),0)pay_amount,
          ISNULL(SUM(pos_qty),0)pos_qty,ISNULL(SUM(pay_amount_10),0)pay_amount_10,			
			(case SUM(pos_qty) when 0 then 0 else  ISNULL(SUM(pay_amount_10)/SUM(pos_qty),0)     end) avg_price 
		   FROM t_bd_branch_info a with(nolock) 
		   LEFT JOIN   [t_custom_payanalysis] b with(nolock) ON a.branch_no=b.branch_no {1}
           where 1=1   and ISNULL(IsClose,0)<>1  AND LEN(a.branch_no)=4 {0}
          GROUP BY a.branch_no,a.branch_name 
		   {2}
			");
            StringBuilder optionCondition = new StringBuilder();
            StringBuilder optionConditionTime = new StringBuilder();
            StringBuilder showNoSale = new StringBuilder();
            
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND a.branch_no like  @branch_no ");
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date filters fill {1}, which sits in the join condition rather than the
                // WHERE. They narrow which analysis rows are summed without removing the branch
                // itself.
                optionConditionTime.Append(" AND b.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                optionConditionTime.Append(" AND b.oper_date <= @endDate ");
            }

            // With showNoSaleInfo true, the {2} slot gets only spaces and branches with zero sales
            // stay in the result. If the key is absent or false, HAVING drops branches whose
            // summed sale_amount is 0.
            if (conditions.ContainsKey("showNoSaleInfo") && conditions["showNoSaleInfo"].ToObject<bool>())
            {
                showNoSale.Append("    ");
            }
            else
            {
                showNoSale.Append("    HAVING ISNULL(SUM(sale_amount),0)<>0 ");
            }

            // The branch-permission fragment from GrantByBranch is built against alias a and
            // appended after the branch filter in the WHERE clause.
            string l_grantCondition = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            optionCondition.Append(l_grantCondition);

            // Fills the three placeholders in order. Any other braces added to the SQL text would
            // also be read as format items by string.Format.
            string sql = string.Format(sb.ToString(), optionCondition.ToString(), optionConditionTime.ToString(),showNoSale.ToString());
            
            return sql;
        }

        /// <summary>
        /// Sum expressions over the result columns. avg_price and the three date columns have none.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_amount) AS sale_amount, SUM(prefer_amount) AS prefer_amount,
                     SUM(pay_amount) AS pay_amount,SUM(pos_qty) AS pos_qty,
                     SUM(pay_amount_10) AS pay_amount_10  ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> ls_params = new List<SqlParameter>();
            DateTime? l_dateTime;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                l_dateTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime l_beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
                if (l_dateTime!=null) l_beginDate = l_dateTime ?? new System.DateTime(1900, 1, 1, 0, 0, 0);
                ls_params.Add(new SqlParameter("@beginDate", l_beginDate.ToString("yyyy-MM-dd")));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                l_dateTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime l_endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);
                if (l_dateTime != null)
                {
                    l_endDate = l_dateTime ?? new System.DateTime(9999, 1, 1, 0, 0, 0);
                }
                ls_params.Add(new SqlParameter("@endDate", l_endDate.ToString("yyyy-MM-dd")));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ls_params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            else
            {
                ls_params.Add(new SqlParameter("@branch_no", "%"));
            }
            return ls_params;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }

    /// <summary>
    /// One report row per branch. The amounts are nullable decimals, while pos_qty is a plain int,
    /// which the ISNULL in the query keeps non-null. The three dates are null when
    /// t_custom_payanalysis has no rows.
    /// </summary>
    public class RptCustomerConsumeNewDTO: BaseReportDTO
    {
        private string _branch_no;
        private string _branch_name;
        private decimal? _sale_amount;
        private decimal? _prefer_amount;
        private decimal? _pay_amount;
        private int _pos_qty;
        private decimal? _pay_amount_10;
        private decimal? _avg_price;
        private DateTime? _create_date;
        private DateTime? _begin_date;
        private DateTime? _end_date;
        
        public string branch_no
        {
            set {
                _branch_no = value;
            }
            get { return _branch_no; }
        }
        public string branch_name { set { _branch_name = value; } get { return _branch_name; } }
        public decimal? sale_amount { set { _sale_amount = value; } get { return _sale_amount; } }
        public decimal? prefer_amount { set { _prefer_amount = value; } get { return _prefer_amount; } }
        public decimal? pay_amount { set { _pay_amount = value; } get { return _pay_amount; } }
        public int pos_qty { set { _pos_qty = value; } get { return _pos_qty; } }
        public decimal? pay_amount_10 { set { _pay_amount_10 = value; } get { return _pay_amount_10; } }
        public decimal? avg_price { set { _avg_price = value; } get { return _avg_price; } }


        public DateTime? create_date { set { _create_date = value; } get { return _create_date; } }
        public DateTime? begin_date { set { _begin_date = value; } get { return _begin_date; } }
        public DateTime? end_date { set { _end_date = value; } get { return _end_date; } }

    }
}
