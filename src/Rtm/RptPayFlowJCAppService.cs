/*
 * Builds the SQL and parameters for a report over stored-value records in t_rm_vip_stored, joined
 * to branch, branch class, payment method, payment flow and operator data. GetSqlString puts the
 * approve_flag filter, one AND clause per supplied condition and the GrantByBranch text into a
 * WHERE at {0}. GetParams adds the matching parameters under the same key checks. RptPayFlowJCDTO,
 * the base class's type argument, has properties named after the query's column aliases.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptPayFlowJCAppService : BaseReportAppService<RptPayFlowJCDTO>
    {
        /// <summary>
        /// The operator, branch and area arguments are only passed on to GrantByBranch.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // When the payment row's sell_way is 'A', pay_amount is real_money times the coin
            // rate. Otherwise, including when no payment row matched, it is ret_amt times the
            // rate, negated, so ret_amt 20 at rate 1 gives -20. A missing payment row gives
            // coin_no 'RMB' and rate 1 through ISNULL. The voucher_no join yields one row per
            // matching payment row, and the pay_amount sum counts each. The with(nolock) hints
            // read without shared locks, so uncommitted rows can appear.
            string sqlString = @"
select a.branch_no,b.branch_name,c.branch_clsno,c.branch_clsname,a.sheet_no,
                         a.pay_way,  
						 d.pay_name,
						 ISNULL(e.coin_no,'RMB') as coin_no,   
                         ISNULL(e.coin_rate,1) as coin_rate,   
						 --(a.real_money* ISNULL(e.coin_rate,1)) as pay_amount, 
					     --isnull(a.tot_money,e.sale_amount) as sale_amount,
                        (CASE WHEN e.sell_way ='A' THEN a.real_money* ISNULL(e.coin_rate,1) ELSE -a.ret_amt* ISNULL(e.coin_rate,1) END) AS pay_amount,
						(CASE WHEN e.sell_way ='A' THEN isnull(a.tot_money,e.sale_amount) ELSE (isnull(a.tot_money,e.sale_amount)) END) AS sale_amount,
                         e.pay_card,   
						 a.cust_no,
						 a.cust_name,
						 a.tel_no,
                         a.oper_date,   
                         f.oper_id,  
                         f.oper_name,
                         a.memo
                    FROM t_rm_vip_stored a with(nolock)
                    left join t_bd_branch_info b with(nolock) on a.branch_no = b.branch_no
					left join t_bd_branch_area c with(nolock) ON b.branch_clsno = c.branch_clsno
					left join t_bd_payment_info d with(nolock) ON a.pay_way = d.pay_way AND (d.pay_flag='0' OR d.pay_flag='6')
					left join t_rm_payflow e with(nolock) on a.sheet_no=e.voucher_no --and e.sell_way='A'
                    left join t_sys_operator f with(nolock) ON a.oper_id = f.oper_id
                    {0}";

            StringBuilder builder = new StringBuilder();
            // Added before any other clause, so only records with approve_flag '1' or '2' are
            // listed.
            builder.Append(" AND a.approve_flag in ('1','2') ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date filter applies to the stored record's own date, so records with no
                // matching payflow row are still kept.
                builder.Append(" AND a.oper_date >= @beginDate ");//标记查询
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.oper_date <= @endDate ");//标记查询
            }
            if (conditions.ContainsKey("branch_no2") && !string.IsNullOrEmpty(conditions["branch_no2"].ToObject<string>().Trim()))
            {
                // The key is branch_no2 but the placeholder is @branch_no, the name GetParams
                // binds it under.
                builder.Append(" AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.oper_id LIKE @oper_id ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.sale_man LIKE @sale_man ");
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.cust_no LIKE @vip_no ");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                builder.Append(" AND a.sheet_no LIKE @flow_no ");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // pay_way is an exact match, unlike the LIKE prefix filters around it.
                builder.Append(" AND a.pay_way = @pay_way ");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // This tests the branch table's class, so a record whose branch has no row in that
                // table drops out.
                builder.Append(" AND b.branch_clsno LIKE @branch_clsno ");
            }

            //加入柜台查询
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Takes characters five to eight of the payment flow_no ('ABCD1234XY' gives
                // '1234') and prefix-matches pos_no against them.
                builder.Append(" AND RIGHT(LEFT(e.flow_no,8),4) LIKE @pos_no ");
            }

            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                // Like pos_no, this tests a payment-flow column, so giving either one drops
                // records with no joined payment row, since LIKE on NULL is not true.
                builder.Append(" AND e.pay_card LIKE @pay_card");
            }

            // The alias 'a' points the restriction at the stored record's branch_no.
            var grantSer = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            builder.Append(grantSer);
            // WHERE 1=1 lets the builder's leading AND attach directly.
            var whereCondition = builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder.ToString()) : "";
            // The SQL passes through string.Format, so any literal brace added to it must be
            // doubled.
            var sqlCondition = string.Format(sqlString, whereCondition);

            return sqlCondition;
        }

        protected override string GetSumSqlString()
        {
            // pay_amount carries its sign from the query, so refunds offset payments in the total.
            return "SUM(pay_amount) AS pay_amount";
        }

        protected override string GetDefaultSort()
        {
            return "oper_date desc";
        }

        /// <summary>
        /// Mirrors GetSqlString key by key. The time argument is not used here.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used only if the conversion yields no value, leaving the lower bound effectively
                // open.
                var preDate = new DateTime(1900, 1, 1, 00, 00, 00);
                if (beginDate.HasValue)
                    preDate = beginDate.Value;
                sqlParams.Add(new SqlParameter("@beginDate", preDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound when the text does not parse to a date value. A plain day
                // as end date is widened to the end of that day, so its rows are included.
                var nowDate = new DateTime(9999, 1, 1, 00, 00, 00);
                if (endDate.HasValue) {
                    nowDate = endDate.Value;
                    // At exactly midnight the value is read as a whole day: one day later minus 3
                    // ms gives 23:59:59.997. A DateTime parameter is sent as SQL Server datetime,
                    // and that is the last value it holds before the next day. An end date with a
                    // time of day is kept as is.
                    if (nowDate.TimeOfDay == TimeSpan.Zero)
                        nowDate = nowDate.AddDays(1).AddMilliseconds(-3);
                }
                sqlParams.Add(new SqlParameter("@endDate", nowDate));
            }
            if (conditions.ContainsKey("branch_no2") && !string.IsNullOrEmpty(conditions["branch_no2"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no2"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_no") && !string.IsNullOrEmpty(conditions["vip_no"].ToObject<string>().Trim()))
            {
                // Typed as varchar of size 20, so the pattern is sent as non-Unicode and anything
                // past 20 characters is cut off.
                SqlParameter p = new SqlParameter("@vip_no", SqlDbType.VarChar, 20);
                p.Value = conditions["vip_no"].ToObject<string>().Trim() + "%";
                sqlParams.Add(p);
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                SqlParameter p = new SqlParameter("@flow_no", SqlDbType.VarChar, 20);
                p.Value = conditions["flow_no"].ToObject<string>().Trim() + "%";
                sqlParams.Add(p);
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // Bound with no wildcard to match the exact comparison in its clause.
                sqlParams.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));//标准字典
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));

            }

            //加入柜台查询
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // pos_no gets the trailing % too, so '12' matches the segment '1234'.
                sqlParams.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_card") && !string.IsNullOrEmpty(conditions["pay_card"].ToObject<string>().Trim()))
            {
                // Same varchar size-20 typing as the vip_no and flow_no patterns.
                SqlParameter p = new SqlParameter("@pay_card", SqlDbType.VarChar, 20);
                p.Value = conditions["pay_card"].ToObject<string>().Trim() + "%";
                sqlParams.Add(p);
            }
            return sqlParams;
        }
    }

    /// <summary>
    /// One row of this report. Each property is named after a column alias the query returns.
    /// </summary>
    public class RptPayFlowJCDTO : BaseReportDTO
    {
        /// <summary>
        /// Backing fields for the properties below. The nullable DateTime and decimal fields can
        /// hold database NULLs, such as pay_amount when real_money is NULL.
        /// </summary>
        private string _branch_clsno;
        private string _branch_clsname;
        private string _branch_no;
        private string _branch_name;
        private string _sheet_no;
        private string _memo;
        /// <summary>
        /// This is the stored record's own date, the one the date filters compare. Its property is
        /// serialized through EvmetorDateTimeConverter.
        /// </summary>
        private DateTime? _oper_date;
        /// <summary>
        /// Comes from tot_money, or from the payment row's sale_amount when tot_money is NULL.
        /// </summary>
        private decimal? _sale_amount;
        /// <summary>
        /// Negative for every row whose payment sell_way is not 'A'.
        /// </summary>
        private decimal? _pay_amount;
        private string _pay_name;
        /// <summary>
        /// The query fills this with 1 whenever the payment row or its rate is missing.
        /// </summary>
        private decimal? _coin_rate;
        private string _cust_no;
        private string _cust_name;
        private string _tel_no;
        /// <summary>
        /// Taken from the operator table, so it is NULL when the record's oper_id has no operator
        /// row. The oper_id filter tests the stored record's own column.
        /// </summary>
        private string _oper_id;
        private string _oper_name;

        /// <summary>
        /// 门店分类
        /// </summary>
        public string branch_clsno
        {
            get { return _branch_clsno; }
            set { _branch_clsno = value; }
        }

        /// <summary>
        /// 门店分类名称
        /// </summary>
        public string branch_clsname
        {
            get { return _branch_clsname; }
            set { _branch_clsname = value; }
        }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no
        {
            get { return _sheet_no; }
            set { _sheet_no = value; }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

   
        /// <summary>
        /// 发生日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amount
        {
            get { return _sale_amount; }
            set { _sale_amount = value; }
        }

        /// <summary>
        /// 付款金额
        /// </summary>
        public decimal? pay_amount
        {
            get { return _pay_amount; }
            set { _pay_amount = value; }
        }

        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name
        {
            get { return _pay_name; }
            set { _pay_name = value; }
        }

     
        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? coin_rate
        {
            get { return _coin_rate; }
            set { _coin_rate = value; }
        }

        /// <summary>
        /// The vip_no filter prefix-matches this column.
        /// </summary>
        public string cust_no
        {
            get { return _cust_no; }
            set { _cust_no = value; }
        }

        public string cust_name
        {
            get { return _cust_name; }
            set { _cust_name = value; }
        }

        /// <summary>
        /// 手机订单人
        /// </summary>
        public string tel_no
        {
            get { return _tel_no; }
            set { _tel_no = value; }
        }

        /// <summary>
        /// 操作工号
        /// </summary>
        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }

        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }

    }
}
