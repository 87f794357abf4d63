/*
 * Lists payments recorded against temporary customer flows, one row per payment, together with the
 * payment method's name. GetSqlString adds a filter for each condition key that is present and
 * non-blank, and GetParams adds a parameter under the same test, so a filter and its parameter
 * appear together or not at all. Every text filter except branch is a prefix match through a
 * trailing %. Branch compares the first four characters, and the dates bound the flow's oper_date.
 * RptGZQueryReturnFlowDTO carries one result row.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptGZQueryReturnFlowAppService : BaseReportAppService<RptGZQueryReturnFlowDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The left join to the payment flow is narrowed by f.flow_no is not null, so flows
            // without a payment row drop out and each remaining payment gives one row. The
            // payment-info join keeps only entries with pay_flag 0, so pay_name is null where no
            // such entry matches.
            string baseSql = @" 
select g.flow_no,g.temp_cust_no as cust_no,g.cust_name,g.cust_man,
g.sale_amt,f.pay_no,f.pay_amount,p.pay_name,f.oper_date as pay_date
from t_rm_gzcustomer g with(nolock)
left join t_rm_gzcustomer_payflow f with(nolock) on g.flow_no=f.flow_no
left join t_bd_payment_info p with(nolock) on (p.pay_way = f.pay_way and p.pay_flag ='0')
where f.flow_no is not null {0} ";

            StringBuilder optionCondition = new StringBuilder();
            // The dates filter the customer flow's oper_date, not the payment's own date that is
            // returned as pay_date.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND g.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND g.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND g.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("pay_no") && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND f.pay_no LIKE @pay_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch is an exact match on the first four characters of the stored code, and
                // GetParams adds no wildcard for it.
                optionCondition.Append(" AND LEFT(g.branch_no,4)=@branch_no");
            }
            if (conditions.ContainsKey("cust_man") && !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND g.cust_man LIKE @cust_man");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND g.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                optionCondition.Append(" AND g.temp_cust_no LIKE @cust_no");
            }
            // GrantByBranch returns the branch-permission fragment for alias g. It follows the
            // user filters in the single {0} slot.
            string l_grantCondition = GrantByBranch("g", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            optionCondition.Append(l_grantCondition);
            string l_sql = string.Format(baseSql, optionCondition.ToString());
            return l_sql;
        }


        protected override string GetSumSqlString()
        {
            // Only pay_amount is totalled. sale_amt comes from the flow row and repeats on each of
            // that flow's payment rows.
            return @"SUM(pay_amount) AS pay_amount";
        }

        protected override string GetDefaultSort()
        {
            // Keeps each flow's payments together, with the newest payment first.
            return "flow_no asc , pay_date desc";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ls_params = new List<SqlParameter>();
            DateTime? l_dateTime;
            // The begin date is passed exactly as parsed. A blank or absent key adds no parameter,
            // which matches GetSqlString.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                l_dateTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime l_beginDate = new System.DateTime(1900, 1, 1, 0, 0, 0);
                if (l_dateTime != null) l_beginDate = l_dateTime ?? new System.DateTime(1900, 1, 1, 0, 0, 0);
                ls_params.Add(new SqlParameter("@beginDate", l_beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                l_dateTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime l_endDate = new System.DateTime(9999, 1, 1, 0, 0, 0);
                if (l_dateTime != null)
                {
                    DateTime l_selectedDate = l_dateTime ?? new System.DateTime(9999, 1, 1, 0, 0, 0);
                    DateTime l_currentDateTime = DateTime.Now;
                    // If the end day is today or later and a time was supplied, that time is the
                    // cutoff. Otherwise the day is extended to 23:59:59, because midnight plus 23
                    // h, 59 min and 59 s gives the last second of that day.
                    if ((DateTime.Compare(l_selectedDate, l_currentDateTime.Date) >= 0) && time != null)
                    {
                        l_endDate = time ?? new System.DateTime(9999, 1, 1, 0, 0, 0);
                    }
                    else
                    {
                        l_endDate = l_dateTime.Value;
                        l_endDate = l_endDate.AddHours(23);
                        l_endDate = l_endDate.AddMinutes(59);
                        l_endDate = l_endDate.AddSeconds(59);
                    }
                }
                ls_params.Add(new SqlParameter("@endDate", l_endDate));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // Prefix match: the trimmed input plus %, so A1 matches A1, A10 and A1X. cust_no,
                // cust_name, cust_man and pay_no below follow the same pattern.
                ls_params.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // No % is added here, because the query compares LEFT(g.branch_no,4) using =.
                ls_params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("cust_no") && !string.IsNullOrEmpty(conditions["cust_no"].ToObject<string>().Trim()))
            {
                ls_params.Add(new SqlParameter("@cust_no", conditions["cust_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                ls_params.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("cust_man") && !string.IsNullOrEmpty(conditions["cust_man"].ToObject<string>().Trim()))
            {
                ls_params.Add(new SqlParameter("@cust_man", conditions["cust_man"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("pay_no") && !string.IsNullOrEmpty(conditions["pay_no"].ToObject<string>().Trim()))
            {
                ls_params.Add(new SqlParameter("@pay_no", conditions["pay_no"].ToObject<string>().Trim() + '%'));
            }
           return ls_params;
        }
    }

    /// <summary>
    /// One payment row. Following the aliases in GetSqlString, cust_no holds the flow's
    /// temp_cust_no and pay_date holds the payment's oper_date.
    /// </summary>
    public class RptGZQueryReturnFlowDTO : BaseReportDTO
    {

        private string _flow_no;
        private string _pay_no;
        private decimal? _sale_amt;
        private string _cust_no;
        private string _cust_name;
        private string _cust_man;
        private decimal? _pay_amount;
        private string _pay_name;
        private DateTime? _pay_date;

        public string flow_no
        {
            set { _flow_no = value; }get { return _flow_no; }
        }

        public string pay_no
        {
            set { _pay_no = value; }
            get { return _pay_no; }
        }

        public decimal? sale_amt
        {
            set { _sale_amt = value; }
            get { return _sale_amt; }
        }

        public string cust_no
        {
            set { _cust_no = value; }
            get { return _cust_no; }
        }

        public string cust_name
        {
            set { _cust_name = value; }
            get { return _cust_name; }
        }

        public string cust_man
        {
            set { _cust_man = value; }
            get { return _cust_man; }
        }

        public decimal? pay_amount
        {
            set { _pay_amount = value; }
            get { return _pay_amount; }
        }

        public string pay_name
        {
            set { _pay_name = value; }
            get { return _pay_name; }
        }
        /// <summary>
        /// pay_date is read and written in JSON through EvmetorDateTimeConverter instead of the
        /// serializer's default date handling.
        /// </summary>
        [Newtonsoft.Json.JsonConverterAttribute(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date
        {
            set { _pay_date = value; }
            get { return _pay_date; }
        }
    
    }
}
