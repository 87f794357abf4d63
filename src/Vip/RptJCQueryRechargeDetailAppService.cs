/*
 * Builds the SQL text and the matching parameter list for a detail report over rows of
 * t_rm_vip_stored whose approve_flag is 1 or 2, each joined to its t_rm_vip_storedinfo plan,
 * operator, branch and payment method. GetSqlString appends a filter for each non-blank condition
 * and then narrows rows by the caller's operator and branch scope. GetParams must add a
 * SqlParameter for every @name that GetSqlString emits, under the same key-present and non-blank
 * tests, or the query cannot run. GetSumSqlString and GetDefaultSort work on the query's output
 * aliases, and RptJCQueryRechargeDetailDTO has one property per alias.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    using Common = EVMETOR.ESHOP5.Common;
    public class RptJCQueryRechargeDetailAppService : Core.BaseReportAppService<RptJCQueryRechargeDetailDTO>
    {
        /// <summary>
        /// The where clause is collected in wheresb and substituted for {0} by string.Format, so
        /// any literal brace added to the SQL text must be doubled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // distinct collapses duplicate rows the left joins can produce; server_id is replaced
            // by the first t_bd_base_code.code_name of type JC matching t3.server_id, or null when
            // none matches, and a branch_no of ALL yields a fixed label instead of the joined
            // branch name. consum_count is text because stored_flag 0 or 5 shows tot_num, while
            // any other flag, including null from an unmatched t3, shows a fixed label.
            var sql = @" 
  select distinct t2.sheet_no,t2.cust_no,t2.cust_name,
		(SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id = t3.server_id) server_id,
		 t3.server_name,t2.Real_money as real_money,
	    t2.Ret_num as ret_num,t2.tel_no,t2.memo,t2.branch_no as recharge_branch_no,
        case t2.branch_no when 'ALL' then '所有分店' else t4.branch_name end as recharge_branch_name,
        t2.valid_date,
		(case t3.stored_flag when '0' then convert(varchar(20),t2.tot_num) when '5' then convert(varchar(20),t2.tot_num) else '不限' end) as consum_count,t2.sale_man,
		sale_man_name = (select sale_name from t_rm_saleman where sale_id = t2.sale_man ),t2.approve_date,
		t_sys_operator.oper_id,
		t_sys_operator.oper_name,t2.oper_date as recharge_date,
		t5.pay_name as pay_way,ISNULL(t2.send_num,0) as send_num
  from  t_rm_vip_stored t2 left join t_rm_vip_storedinfo t3 on t2.server_no = t3.server_no and t2.server_type_code = t3.server_id
            --and t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END)
  left join t_sys_operator on t2.oper_id = t_sys_operator.oper_id
  left join t_bd_branch_info t4 on t2.branch_no = t4.branch_no
 left join t_bd_payment_info t5 on t5.pay_way =t2.pay_way
 {0}";
            StringBuilder wheresb = new StringBuilder();
            // Appended first, so wheresb is never empty and whereStr always carries a WHERE. A
            // null pay_flag fails the t5 test, so rows without a matching payment method are
            // dropped and the left join to t5 behaves as an inner join.
            wheresb.Append(" AND (t2.approve_flag = '1' or t2.approve_flag = '2' ) and t5.pay_flag='0' ");
            // Each optional filter is added only when the key exists and its trimmed string is
            // non-empty; a key holding JSON null makes ToObject<string>() return null and Trim()
            // throw.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t2.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t2.approve_date <= @endDate ");
            }
            // The LIKE filters depend on GetParams appending %, so each one matches values that
            // start with the entered text.
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t2.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t2.tel_no LIKE @tel_no");
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t3.server_id LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t2.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t2.branch_no LIKE @branch_no");
            }

            // grantBranch is spliced into the SQL as text, so the IN list and the = comparisons
            // below only parse when it is already written as SQL literals; every scope test
            // compares just the first four characters of t2.branch_no.
            var grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // An operator id of 1001 skips this whole block, so neither the sale_flag restriction
            // nor any branch scope is applied.
            if (currentOperId != "1001")
            {
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    wheresb.Append(" and( t2.sale_man = @sale_id ) ");
                }
                // Three cases: branch 0000 with area login limits rows to the granted list, or
                // adds nothing when that list is empty; branch 0000 without area login adds no
                // scope; any other branch needs a non-empty grantBranch, or else gets 1=2 and
                // returns no rows.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        wheresb.Append(" and left(t2.branch_no,4) in (" + grantBranch + ") ");
                    }
                }
                else
                {
                    if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // Covers branches whose branch_header equals grantBranch, plus
                                // grantBranch itself when its own trade_type is 1.
                                wheresb.AppendFormat(" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                            }
                            else
                            {
                                // The setting is read only on this path, with a default of 0.
                                var posCrossJC = _sysSetSrv.GetSystemValByVarId("pos_cross_jc", "0", true);
                                // With trade type 3 and the setting at 1, grantBranch is ignored
                                // and the scope is every branch headed by 0000 whose trade_type is
                                // neither 1 nor 8; in every other case only the granted branch
                                // matches.
                                if (currentBranchTradeType == "3" && posCrossJC == "1")
                                {
                                    wheresb.AppendFormat(" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = '0000' and trade_type != '1' and trade_type!='8') ");
                                }
                                else
                                {
                                    wheresb.AppendFormat(" AND left(t2.branch_no,4)={0}", grantBranch);
                                }
                            }

                        }
                        else wheresb.Append(" AND 1=2");
                    }
                }
            }
            var whereStr = wheresb.Length > 0 ? string.Format(" WHERE 1=1 {0}", wheresb.ToString()) : "";
            var querySql = string.Format(sql, whereStr);
            return querySql;
        }


        /// <summary>
        /// Refers to the output alias real_money, so renaming that alias in the select list has to
        /// be mirrored here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(real_money) AS real_money";
        }


        protected override string GetDefaultSort()
        {
            return "sheet_no desc";
        }




        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                // If the value converts to null, this fixed early DateTime is used, which leaves
                // the lower bound effectively open.
                DateTime d = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                    d = dt.Value;
                parameters.Add(new SqlParameter("@beginDate", d));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime d = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    // Worked cases: an end date of today with time set uses time, so rows approved
                    // after that moment are left out; a past day D becomes D 23:59:59 so the whole
                    // day counts; a future day with no time also gets its own 23:59:59; a null
                    // conversion keeps the far-future default.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        d = time.Value;
                    }
                    else
                    {
                        d = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", d));
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // Trimmed input plus %, so ab becomes ab% and matches as a prefix.
                parameters.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // VarChar of size 20, a size that includes the appended %; SqlClient truncates a
                // longer value to that size.
                SqlParameter sheet_no = new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20);
                sheet_no.Value = conditions["sheet_no"].ToObject<string>().Trim() + "%";
                parameters.Add(sheet_no);
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                SqlParameter tel_no = new SqlParameter("@tel_no", System.Data.SqlDbType.VarChar, 20);
                tel_no.Value = conditions["tel_no"].ToObject<string>().Trim() + "%";
                parameters.Add(tel_no);
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@server_id", conditions["server_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@server_no", conditions["server_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Added whenever sale_flag is true. A missing sale_id becomes an empty string, which
            // matches only rows whose sale_man is empty.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                parameters.Add(new SqlParameter("@sale_id", saleId));
            }
            return parameters;
        }
    }

    /// <summary>
    /// Each property name matches a column alias in the detail query. server_id holds
    /// t_bd_base_code.code_name rather than t3.server_id, and consum_count is a string because the
    /// query returns either text digits or a fixed label.
    /// </summary>
    public class RptJCQueryRechargeDetailDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 储值单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 客户号
        /// </summary>
        public string cust_no { get; set; }

        /// <summary>
        /// 客户姓名
        /// </summary>
        public string cust_name { get; set; }

        /// <summary>
        /// 储值方式编码
        /// </summary>
        public string server_id { get; set; }

        /// <summary>
        /// 储值方式名称
        /// </summary>
        public string server_name { get; set; }

        /// <summary>
        /// 消费限次
        /// </summary>
        public string consum_count { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal? real_money { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 充值门店编码
        /// </summary>
        public string recharge_branch_no { get; set; }

        /// <summary>
        /// 充值门店
        /// </summary>
        public string recharge_branch_name { get; set; }

        /// <summary>
        /// 充值时间
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Common.EvmetorDateTimeConverter))]
        public DateTime? recharge_date { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Common.EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string tel_no { get; set; }

        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// 营业员名称
        /// </summary>
        public string sale_man_name { get; set; }

        /// <summary>
        /// 操作员编码
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 赠送次数
        /// </summary>
        public int? send_num { get; set; }
    }
}
