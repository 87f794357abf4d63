/*
 * Builds a summary over the same t_rm_vip_stored rows, grouped by server_type_code, t3.server_name
 * and t3.stored_flag, with per-group totals of tot_num, tot_money and real_money. GetSqlString
 * assembles the same optional filters and the same operator and branch scope as the detail report.
 * GetParams must produce a SqlParameter for each @name those filters emit, under identical tests.
 * Unlike the detail query, no payment-method condition applies, and the t3 join also requires
 * matching branch_no unless t3.branch_no is ALL.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptJCQueryRechargeSumAppService : Core.BaseReportAppService<RptJCQueryRechargeSumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A t3 row whose branch_no is ALL joins to any t2 branch, any other t3 row only to the
            // same branch; unmatched t2 rows keep null t3 columns and group per server_type_code
            // under a null server_name. The code_name lookup can sit outside the aggregates
            // because it depends only on the grouped t2.server_type_code. tot_num is summed, then
            // shown as text for stored_flag 0 or 5 and as a fixed label otherwise.
            var sql = @" 
 select (SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id =  t2.server_type_code) server_id,
		t3.server_name,(case t3.stored_flag when '0' then convert(varchar(20),sum(tot_num)) when '5' then convert(varchar(20),sum(tot_num)) else '不限' end) as  tot_num,sum(tot_money) tot_money,sum(real_money) real_money,t2.server_type_code
  from  t_rm_vip_stored t2
        LEFT JOIN dbo.t_rm_vip_storedinfo t3 ON t2.server_no=t3.server_no and t2.server_type_code = t3.server_id 
		and t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END)
		LEFT JOIN t_bd_branch_info t4 ON t2.branch_no = t4.branch_no
  {0}
group by t2.server_type_code,t3.server_name,t3.stored_flag";
            StringBuilder wheresb = new StringBuilder();
            // Always present, so the WHERE is always emitted; no pay_flag test is added here, so
            // rows are kept whatever their payment method.
            wheresb.Append(" AND (t2.approve_flag = '1' or t2.approve_flag = '2' )");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t2.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wheresb.Append(" AND t2.approve_date <= @endDate ");
            }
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
                // Filters on t2.server_type_code rather than t3.server_id, so it still applies to
                // rows that have no matching t3.
                wheresb.Append(" AND t2.server_type_code LIKE @server_id"); 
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

            // Same scope rules as the detail report: operator 1001 skips them all; branch 0000
            // limits rows to the granted list only under area login; any other branch with an
            // empty grantBranch returns nothing through 1=2.
            var grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    wheresb.Append(" and( t2.sale_man = @sale_id ) ");
                }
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
                                // Keeps branches headed by grantBranch and grantBranch itself when
                                // its trade_type is 1; grantBranch must already be a SQL literal
                                // for this to parse.
                                wheresb.AppendFormat(" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                            }
                            else
                            {
                                var posCrossJC = _sysSetSrv.GetSystemValByVarId("pos_cross_jc", "0", true);
                                // Trade type 3 with pos_cross_jc at 1 drops grantBranch in favour
                                // of all branches headed by 0000 except trade types 1 and 8;
                                // otherwise only the first four characters equal to grantBranch
                                // match.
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
        /// On the summary output, real_money is already a per-group sum, so this adds up the group
        /// totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(real_money) AS real_money";
        }


        /// <summary>
        /// server_id is the looked-up code_name alias, so rows are ordered by that text, not by
        /// server_type_code.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "server_id desc";
        }



        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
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
                    // An end date on or after today uses time when it is supplied; any earlier
                    // day, or any day when time is null, is stretched to 23:59:59 of that day.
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
                // Each text filter gets a trailing %, so for example 13 becomes 13% and matches by
                // prefix.
                parameters.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The size 20 counts the added %, and SqlClient truncates longer values to it.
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
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // An absent sale_id gives an empty string, which then matches only rows whose
                // sale_man is empty.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                parameters.Add(new SqlParameter("@sale_id", saleId));
            }
            return parameters;
        }
    }

    /// <summary>
    /// Properties line up with the summary aliases server_id, server_name, tot_num, tot_money,
    /// real_money and server_type_code. tot_num is a string because the query returns either the
    /// summed count as text or a fixed label.
    /// </summary>
    public class RptJCQueryRechargeSumDTO : Core.BaseReportDTO
    {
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
        /// 消费次数
        /// </summary>
        public string tot_num { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? tot_money { get; set; }

        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal? real_money { get; set; }

        /// <summary>
        /// 储值方式编码
        /// </summary>
        public string server_type_code { get; set; }
    }
}
