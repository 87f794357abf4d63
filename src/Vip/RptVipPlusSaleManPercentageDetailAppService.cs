/*
 * Lists individual t_rm_vip_plusflow rows for a branch and salesman detail report, with amounts
 * signed by sale direction and names looked up per row. GetSqlString puts date, branch and
 * salesman filters plus a branch grant clause into {0}. GetParams supplies the matching @
 * parameters under the same key tests, so the two must change together.
 * RptVipPlusSaleManPercentageDetailDTO holds one row, and its property names match the SELECT
 * aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Report service whose overrides return the detail query, its parameters, its total columns
    /// and its sort order.
    /// </summary>
    public class RptVipPlusSaleManPercentageDetailAppService : BaseReportAppService<RptVipPlusSaleManPercentageDetailDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows with sell_way 'B' have sale_amt, return_amt and real_amt negated, so totals net
            // them out: a sale of 100 and a 'B' row of 30 sum to 70. Each lookup subquery must
            // return at most one row or the query fails. The LEFT JOIN keeps flows that have no
            // vip_info row, leaving vip_name NULL.
            string strSql = @" SELECT 
	                                a.branch_no, branch_name=(SELECT branch_name FROM t_bd_branch_info WHERE branch_no=a.branch_no), 
	                                a.sale_man, sale_name=(SELECT sale_name FROM t_rm_saleman WHERE sale_id=a.sale_man), 
	                                (case when sell_way = 'B' then -1 else 1 end) *a.sale_amt AS sale_money, (case when sell_way = 'B' then -1 else 1 end) * a.return_amt AS dpfm_amt,
	                                card_type=(SELECT [type_name] FROM t_rm_vip_type WHERE [type_id]=a.card_type),
	                                (case when sell_way = 'B' then -1 else 1 end)* a.real_amt as real_amt,
                                    a.card_id, a.card_no, v.vip_name, a.flow_no,a.return_flowno,
	                                a.plus_no, plus_name=(SELECT plus_name FROM t_rm_vip_plus WHERE plus_no=a.plus_no),
                                    a.oper_date 
                                FROM t_rm_vip_plusflow a
                                LEFT JOIN t_rm_vip_info v ON a.card_id = v.card_id
                                WHERE 1=1 {0}";

            StringBuilder builder = new StringBuilder();

            // Each filter is added only when its key exists and its trimmed value is non-empty,
            // the same test GetParams uses. A JSON null value makes Trim throw.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Whether this matches by prefix or exactly depends on the value that
                // GetExactOrPartParam returns in GetParams; sale_man below works the same way.
                builder.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.sale_man LIKE @sale_man");
            }



            // Grant clause built against alias a and column branch_no, appended after the request
            // filters. There is no operator check in this method, so it is added for every caller.
            string branchStr = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(branchStr);
            // There is no GROUP BY, so the query returns one output row per flow row.
            string finalSql = string.Format(strSql, builder.ToString());
            return finalSql;
        }



        protected override string GetDefaultSort()
        {
            // Detail rows come back in flow order by a.oper_date when no other sort is given.
            return "oper_date";
        }
        /// <summary>
        /// Adds parameters for exactly the filters GetSqlString added. time is used only to cap the
        /// end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback kept when the token converts to null.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    beginTime = (DateTime)beginDate;
                result.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();

                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An endDate of today or later, when time is supplied, ends at time. Otherwise
                    // 23:59:59 is added, so midnight becomes 23:59:59 the same day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        endTime = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                result.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string branch_no = conditions["branch_no"].ToObject<string>().Trim();
                // The string returned by GetExactOrPartParam becomes the LIKE pattern for the
                // branch_no filter.
                result.Add(new SqlParameter("@branch_no", base.GetExactOrPartParam(branch_no, false)));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                string sale_man = conditions["sale_man"].ToObject<string>().Trim();
                result.Add(new SqlParameter("@sale_man", base.GetExactOrPartParam(sale_man, false)));
            }

            return result;
        }

        protected override string GetSumSqlString()
        {
            // Totals the three signed amount columns. dpfm_amt is the signed return_amt, so its
            // total nets returns the same way.
            return "SUM(sale_money) AS sale_money,SUM(real_amt) AS real_amt,SUM(dpfm_amt) AS dpfm_amt";
        }
    }

    public class RptVipPlusSaleManPercentageDetailDTO : BaseReportDTO
    {
        private string _branch_no;
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        private string _branch_name;
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        private string _sale_man;
        public string sale_man
        {
            get { return _sale_man; }
            set { _sale_man = value; }
        }

        private string _sale_name;
        public string sale_name
        {
            get { return _sale_name; }
            set { _sale_name = value; }
        }

        private decimal? _sale_money;
        public decimal? sale_money
        {
            get { return _sale_money; }
            set { _sale_money = value; }
        }

        private decimal? _dpfm_amt;
        public decimal? dpfm_amt
        {
            get { return _dpfm_amt; }
            set { _dpfm_amt = value; }
        }

        private decimal? _real_amt;
        public decimal? real_amt
        {
            get { return _real_amt; }
            set { _real_amt = value; }
        }

        private string _card_id;
        public string card_id
        {
            get { return _card_id; }
            set { _card_id = value; }
        }

        private string _card_no;
        public string card_no
        {
            get { return _card_no; }
            set { _card_no = value; }
        }

        private string _vip_name;
        public string vip_name
        {
            get { return _vip_name; }
            set { _vip_name = value; }
        }

        private string _card_type;
        public string card_type
        {
            get { return _card_type; }
            set { _card_type = value; }
        }

        private string _flow_no;
        public string flow_no
        {
            get { return _flow_no; }
            set { _flow_no = value; }
        }

        private string _plus_no;
        public string plus_no
        {
            get { return _plus_no; }
            set { _plus_no = value; }
        }


        private string _plus_name;
        public string plus_name
        {
            get { return _plus_name; }
            set { _plus_name = value; }
        }


        private string _return_flowno;
        public string return_flowno
        {
            get { return _return_flowno; }
            set { _return_flowno = value; }
        }

        private DateTime? _oper_date;
        public DateTime? oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }
    }
}
