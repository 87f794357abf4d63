/*
 * Builds the SQL for a report of gift certificates issued to member cards, plus its parameters, a
 * sum expression and a default sort. GetSqlString wraps a select of certificate, member,
 * payment-flow, salesperson and operator data in a derived table aliased a. It then appends
 * optional filters, branch permission clauses and a status filter. GetParams must add one
 * SqlParameter for each named parameter those clauses use, under the same tests. Each
 * certificate's status is derived in SQL from its stored status and validity period, so the status
 * filter works on that derived value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// Supplies the query pieces for the member gift certificate report, whose rows are
    /// RptGiftCertificateQueryVipDTO.
    /// </summary>
    public class RptGiftCertificateQueryVipAppService : BaseReportAppService<RptGiftCertificateQueryVipDTO>
    {
        /// <summary>
        /// Returns the full SQL text with its filter inserted at {0}. The caller's conditions only
        /// decide which clauses appear; their values travel separately as parameters built by
        /// GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each payment flow join is limited to flow_id 1. Cashier and salesperson come from
            // the flow of flow_no first and fall back through ISNULL to the flow of send_flowno.
            // When flow_no is empty and memo equals the fixed marker text, the cashier id is
            // pay_oper and its name is looked up directly instead. Date columns are returned as
            // yyyy-mm-dd text by CONVERT style 121 cut to 10 characters. The SQL must hold no
            // braces other than {0}, because string.Format fills it.
            string sql = @" 
             select * from 
                        ( 
                        select a.giftcert_no,(case a.gift_type when '0' then '代金券'  else (case a.gift_type when '1' then '领用券' else '折扣券' end) end) as cert_typename,a.gift_money,
                        (case status when '2' then '已终止' when '3' then '已用' 
			                                                 else 
                         (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),a.begin_date,121) and convert(varchar(10),a.end_date,121)) then '可用' 
					                                                  when (convert(varchar(10),getdate(),121)<convert(varchar(10),a.begin_date,121)) then '可用'
			 		                                                  else '已终止' end ) 
			                                                 end ) as cert_status,
                         (case status when '2' then '2' when '3' then '3' 
			                                                 else 
				                                                (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),a.begin_date,121) and convert(varchar(10),a.end_date,121)) then '1' 
					                                                  when (convert(varchar(10),getdate(),121)<convert(varchar(10),a.begin_date,121)) then '1'
                                                                       else '2' end ) 
			                                                 end ) as status,
                        a.card_id,b.vip_name,a.oper_id,dbo.fn_get_oper_name(a.oper_id) as send_opername,dbo.fn_get_branch_name(a.send_branch) as send_branchname,
                        CONVERT(varchar(10),a.begin_date,121) as begin_date,CONVERT(varchar(10),a.end_date,121) as end_date,
                        dbo.fn_get_branch_name(a.pay_branch) as pay_branchname,CONVERT(varchar(10),a.pay_date,121) as pay_date,
                        CONVERT(varchar(10),a.oper_date,121) as oper_date,
                        a.flow_no,a.plan_no,a.send_flowno 
                        ,CASE WHEN ISNULL(a.flow_no,'')='' AND a.memo='已核销' THEN a.pay_oper ELSE ISNULL(x.oper_id,y.oper_id) END as sy_oper --收银员
						,CASE WHEN ISNULL(a.flow_no,'')='' AND a.memo='已核销' THEN (SELECT oper_name FROM t_sys_operator WHERE oper_id=a.pay_oper) ELSE w.oper_name END oper_name

						,ISNULL(x.sale_man,y.sale_man) as sale_man --营业员
						,z.sale_name

                        from t_rm_gift_certificate a
                        left outer join t_rm_vip_info b on a.card_id=b.card_id
                        left outer join t_rm_giftcert_baseinfo c on a.cert_code=c.cert_code
                        --获取收银员、营业员
					    left join t_rm_payflow x on ( a.flow_no=x.flow_no) and x.flow_id=1
						left join t_rm_payflow y on a.send_flowno=y.flow_no and y.flow_id=1
                        left join t_rm_saleman z on (z.sale_id = ISNULL(x.sale_man,y.sale_man))
						left join t_sys_operator w  on (w.oper_id=ISNULL(x.oper_id,y.oper_id))
            {0}";

            // The member filter is always present, so certificates whose card_id is null or empty
            // never appear. Because of it strWhere is never empty.
            StringBuilder strWhere = new StringBuilder();
            strWhere.Append(" AND isnull(a.card_id,'')<>''");
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Both sides are cut to yyyy-mm-dd text, so the filter works by calendar day of
                // oper_date. For example, a beginDate of day 10 at 15:00 still keeps certificates
                // issued at 08:00 on day 10.
                strWhere.Append(" AND  convert(varchar(10),a.oper_date,121) >=convert(varchar(10),@beginDate,121) ");
            }

            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // For the same reason the time of day GetParams puts on @endDate has no effect
                // here, and every certificate issued on the end day is included.
                strWhere.Append(" AND convert(varchar(10),a.oper_date,121) <= convert(varchar(10),@endDate,121) ");
            }

            //提货券类型
            if (conditions.ContainsKey("gift_type") && !string.IsNullOrEmpty(conditions["gift_type"].ToObject<string>().Trim()))
            {
                // GetParams appends % to gift_type, card_id, giftcert_no and send_branch, so these
                // filters are prefix matches. For example, card_id 88 matches 8801.
                strWhere.Append(" AND a.gift_type like @gift_type");
            }

            //会员编码
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_id like  @card_id");
            }

            //提货券编码
            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.giftcert_no like  @giftcert_no");
            }

            //领取门店
            if (conditions.ContainsKey("send_branch") && !string.IsNullOrEmpty(conditions["send_branch"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.send_branch like @send_branch");
            }


            //活动编码
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // GetParams pads plan_no and cert_clsno with % on both sides, so they match
                // anywhere in the code.
                strWhere.Append(" AND a.plan_no like @plan_no");
            }

            //分类
            if (conditions.ContainsKey("cert_clsno") && !string.IsNullOrEmpty(conditions["cert_clsno"].ToObject<string>().Trim()))
            {
                // cert_clsno comes from the left-joined base info table c. When this filter is
                // set, certificates with no matching cert_code drop out, because their NULL class
                // never satisfies LIKE.
                strWhere.Append(" AND c.cert_clsno like @cert_clsno");
            }

            // GetGrantBranch's result is spliced into the SQL as text, not as a parameter. It is a
            // single value when comparing against one branch, and the contents of an IN list for
            // an area login. For any operator other than 1001, an empty result blocks every row
            // with 1=2.
            var tmpSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            //验证权限
            if (currentOperId != "1001")
            {
                // Each permission clause below compares only the first four characters of
                // send_branch, so a longer send_branch code is counted under its four-character
                // prefix.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(tmpSql))
                    {
                        // A branch header sees certificates sent by every branch whose
                        // branch_header is the granted branch. It also sees the granted branch
                        // itself when that branch's trade_type is '1'. Any other branch sees only
                        // its own.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            strWhere.Append(" AND left(a.send_branch,4) IN( select branch_no from t_bd_branch_info where branch_header = " + tmpSql + " or (trade_type = '1' and branch_no =" + tmpSql + ") )");

                        }
                        else
                        {
                            strWhere.Append(" AND left(a.send_branch,4)=" + tmpSql);
                        }
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(tmpSql))
                    {
                        strWhere.Append(" AND left(a.send_branch,4) IN(" + tmpSql + ")");
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // Headquarters without area login keeps every send branch except those listed
                    // with a branch_header other than '0000'. Here tmpSql is only tested for
                    // emptiness and is not used in the clause.
                    if (!string.IsNullOrEmpty(tmpSql))
                    {
                        strWhere.Append(" AND left(a.send_branch,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' )");
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
            }

            // This closes the derived table opened by select * from (, so the status filter tests
            // the computed status code rather than the stored column. Stored '2' and '3' are kept
            // as they are. Any other stored status becomes '1' when today is within or before the
            // period, and '2' once the period has ended. For example, stored '0' valid from day 10
            // to day 20 reads '1' on day 15 and '2' on day 21.
            strWhere.Append(" ) a where a.status like @status ");

            // Since strWhere is never empty, the result always starts with WHERE 1=1, followed by
            // the AND clauses and the closing status filter.
            var where = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            var sqlString = string.Format(sql, where);
            return sqlString;
        }

        /// <summary>
        /// The sum uses the outer column name gift_money, which is also the DTO property name.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "sum(gift_money) as gift_money";
        }

        protected override string GetDefaultSort()
        {
            // Groups each member's certificates together, with giftcert_no in descending order
            // within each card.
            return "card_id asc,giftcert_no desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, the year-1900 default is kept, which leaves the
                // range open at the start.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime vBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) vBeginDate = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", vBeginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime vEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // Whichever branch runs, the end becomes 23:59:59 of the given day; for
                    // example, day 20 becomes day 20 at 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        vEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    else
                    {
                        vEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", vEndDate));
            }

            if (conditions.ContainsKey("gift_type") && !string.IsNullOrEmpty(conditions["gift_type"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@gift_type", conditions["gift_type"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("giftcert_no") && !string.IsNullOrEmpty(conditions["giftcert_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@giftcert_no", conditions["giftcert_no"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("send_branch") && !string.IsNullOrEmpty(conditions["send_branch"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@send_branch", conditions["send_branch"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@plan_no", "%" + conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("cert_clsno") && !string.IsNullOrEmpty(conditions["cert_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@cert_clsno", "%" + conditions["cert_clsno"].ToObject<string>().Trim() + "%"));
            }
            // status is read without a ContainsKey check, so the conditions must always contain
            // it. A blank status yields '%', and the filter then keeps every status.
            list.Add(new SqlParameter("@status", conditions["status"].ToObject<string>().Trim() + "%"));
            return list;
        }
    }

    /// <summary>
    /// One row of the report. Every property name equals a column alias in GetSqlString's select
    /// list, while the derived numeric status column has no property here.
    /// </summary>
    public class RptGiftCertificateQueryVipDTO : BaseReportDTO
    {
        private string _card_id;
        public string card_id
        {
            get { return this._card_id; }
            set { this._card_id = value; }
        }
        private string _vip_name;
        public string vip_name
        {
            get { return this._vip_name; }
            set { this._vip_name = value; }
        }
        private string _giftcert_no;
        public string giftcert_no
        {
            get { return this._giftcert_no; }
            set { this._giftcert_no = value; }
        }
        /// <summary>
        /// Label derived in SQL from gift_type: '0', '1' and any other value each map to their own
        /// fixed text.
        /// </summary>
        private string _cert_typename;
        public string cert_typename
        {
            get { return this._cert_typename; }
            set { this._cert_typename = value; }
        }
        /// <summary>
        /// Nullable, so a NULL gift_money from the certificate table can be held.
        /// </summary>
        private decimal? _gift_money;
        public decimal? gift_money
        {
            get { return this._gift_money; }
            set { this._gift_money = value; }
        }
        /// <summary>
        /// Label matching the derived status code; certificates past their end date get the same
        /// label as stored status '2'.
        /// </summary>
        private string _cert_status;
        public string cert_status
        {
            get { return this._cert_status; }
            set { this._cert_status = value; }
        }
        private string _oper_id;
        public string oper_id
        {
            get { return this._oper_id; }
            set { this._oper_id = value; }
        }
        private string _send_opername;
        public string send_opername
        {
            get { return this._send_opername; }
            set { this._send_opername = value; }
        }
        private string _send_branchname;
        public string send_branchname
        {
            get { return this._send_branchname; }
            set { this._send_branchname = value; }
        }
        /// <summary>
        /// Dates are strings because the SQL already formats them as yyyy-mm-dd.
        /// </summary>
        private string _begin_date;
        public string begin_date
        {
            get { return this._begin_date; }
            set { this._begin_date = value; }
        }
        private string _end_date;
        public string end_date
        {
            get { return this._end_date; }
            set { this._end_date = value; }
        }
        private string _pay_branchname;
        public string pay_branchname
        {
            get { return this._pay_branchname; }
            set { this._pay_branchname = value; }
        }
        private string _pay_date;
        public string pay_date
        {
            get { return this._pay_date; }
            set { this._pay_date = value; }
        }
        private string _oper_date;
        public string oper_date
        {
            get { return this._oper_date; }
            set { this._oper_date = value; }
        }
        private string _flow_no;
        public string flow_no
        {
            get { return this._flow_no; }
            set { this._flow_no = value; }
        }
        private string _plan_no;
        public string plan_no
        {
            get { return this._plan_no; }
            set { this._plan_no = value; }
        }
        private string _send_flowno;
        public string send_flowno
        {
            get { return this._send_flowno; }
            set { this._send_flowno = value; }
        }
        /// <summary>
        /// Cashier id: pay_oper for marked certificates without flow_no, otherwise the operator of
        /// the payment flow.
        /// </summary>
        private string _sy_oper;
        public string sy_oper
        {
            get { return this._sy_oper; }
            set { this._sy_oper = value; }
        }
        private string _oper_name;
        public string oper_name
        {
            get { return this._oper_name; }
            set { this._oper_name = value; }
        }
        /// <summary>
        /// Salesperson id from the payment flow of flow_no, or of send_flowno when the first gives
        /// none; sale_name is its name from t_rm_saleman.
        /// </summary>
        private string _sale_man;
        public string sale_man
        {
            get { return this._sale_man; }
            set { this._sale_man = value; }
        }
        private string _sale_name;
        public string sale_name
        {
            get { return this._sale_name; }
            set { this._sale_name = value; }
        }

    }
}
