/*
 * Builds a salesperson summary of counted-service recharges from approved t_rm_vip_stored sheets.
 * GetSqlString chooses between a query that credits the sheet's own salesperson and one that
 * credits the card owner's salesperson. It fills the {0} slot with filters and branch rights, and
 * GetParams supplies the matching parameters using the same key tests.
 * RptJCQuerySaleManRechargeSumDTO holds one row; its tot_num is text because the query can return
 * a label instead of a count.
 */
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 计次服务账户交易汇总
    /// </summary>
    public class RptJCQuerySaleManRechargeSumAppService : BaseReportAppService<RptJCQuerySaleManRechargeSumDTO>
    {
        /// <summary>
        /// A querytype of "sale", or a missing or blank value, credits each sheet to its own
        /// sale_man. Any other value credits the sheet to the sale_id of the card owner in
        /// t_rm_vip_info.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string query_type = string.Empty;
            if (conditions.ContainsKey("querytype") && !string.IsNullOrEmpty(conditions["querytype"].ToObject<string>().Trim()))
            {
                query_type = conditions["querytype"].ToObject<string>().Trim();
            }
            if (string.IsNullOrEmpty(query_type))
                query_type = "sale";

            string sql = string.Empty;
            if (query_type == "sale")
            {
                // tot_num is returned as varchar. For stored_flag '0' or '5' it is the summed
                // count converted to text; for any other flag it is the fixed label '不限'.
                // stored_flag is in the GROUP BY so the CASE can read it for each group. The t3
                // join requires a matching server_no, a match between server_type_code and
                // t3.server_id, and a branch match, where a t3 branch of 'ALL' accepts any branch.
                sql = @" 
                     select isnull(t2.sale_man,'') as sale_man,isnull(c.sale_name,'') sale_name,
                            (SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id =  t2.server_type_code) server_id,
		                    t3.server_name,(case t3.stored_flag when '0' then convert(varchar(20),sum(tot_num)) when '5' then convert(varchar(20),sum(tot_num)) else '不限' end) as  tot_num,sum(tot_money) tot_money,sum(real_money) real_money,t2.server_type_code
                      from  t_rm_vip_stored t2
                            left join t_rm_saleman c on c.sale_id = t2.sale_man 
                            LEFT JOIN t_rm_vip_storedinfo t3 ON t2.server_no=t3.server_no and t2.server_type_code = t3.server_id
                                and t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END)
		                    LEFT JOIN t_bd_branch_info t4 ON t2.branch_no = t4.branch_no
                      {0}
                    group by isnull(t2.sale_man,''),isnull(c.sale_name,''),t2.server_type_code,t3.server_name,t3.stored_flag";
            }
            else
            {
                // In this member-based variant, the inner join to t_rm_vip_info drops sheets whose
                // card has no member row. The t3 branch condition is commented out, so storedInfo
                // rows match on service number and type code alone.
                sql = @" 
                     select  isnull(b.sale_id,'') as sale_man,isnull(c.sale_name,'') sale_name,
                            (SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id =  t2.server_type_code) server_id,
		                    t3.server_name,(case t3.stored_flag when '0' then convert(varchar(20),sum(tot_num)) when '5' then convert(varchar(20),sum(tot_num)) else '不限' end) as  tot_num,sum(tot_money) tot_money,sum(real_money) real_money,t2.server_type_code
                      from  t_rm_vip_stored t2
                            inner Join t_rm_vip_info b on b.card_id = t2.card_id
                            left join t_rm_saleman c on c.sale_id = b.sale_id 
                            LEFT JOIN t_rm_vip_storedinfo t3 ON t2.server_no=t3.server_no and t2.server_type_code = t3.server_id
                                --and t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END)
		                    LEFT JOIN t_bd_branch_info t4 on t2.branch_no = t4.branch_no
                      {0}
                    group by isnull(b.sale_id,''),isnull(c.sale_name,''),t2.server_type_code,t3.server_name,t3.stored_flag";
            }
            // Only sheets with approve_flag '1' or '2' are counted. Because this filter comes
            // first, the builder is never empty and the WHERE clause is always produced.
            StringBuilder search_sql = new StringBuilder();
            search_sql.Append(" AND (t2.approve_flag = '1' or t2.approve_flag = '2' )");
            // The date filters apply to the sheet's approve_date. Each filter appears only when
            // its key is present and its trimmed value is non-empty, matching the tests in
            // GetParams.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.approve_date <= @endDate ");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.tel_no LIKE @tel_no");
            }
            // Here the server_id condition filters t2.server_type_code, the code from which the
            // output server_id is looked up.
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.server_type_code LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.branch_no LIKE @branch_no");
            }
            // The salesperson filter follows the column of the chosen query, because alias b
            // exists only in the member-based query.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                if (query_type == "sale")
                {
                    search_sql.Append(" AND t2.sale_man LIKE @sale_man");
                }
                else
                {
                    search_sql.Append(" AND b.sale_id LIKE @sale_man");
                }
            }

            // The branch rights are the same as in the consumption report but apply to the sheet's
            // branch. Operator 1001 and non-area logins at branch 0000 are not restricted. Area
            // logins at 0000 are limited to grantBranch only when it is non-empty. Any other
            // branch with an empty grantBranch gets 1=2 and returns no rows.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (isAreaLogin && currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch is placed into the SQL text as it stands, so it must already
                        // be valid SQL for an IN list.
                        search_sql.Append(" and left(t2.branch_no,4) in (" + grantBranch + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (currentBranchTradeType == "1")
                        {
                            // Trade type 1 sees sheets from branches headed by grantBranch, plus
                            // grantBranch itself when its trade_type is 1.
                            search_sql.AppendFormat(" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            // When the trade type is 3 and pos_cross_jc is "1" (the default is
                            // "0"), sheets from every branch under header 0000 with a trade_type
                            // other than 1 or 8 are visible. Otherwise a sheet matches only when
                            // the first four characters of its branch_no equal grantBranch.
                            string pos_cross_jc = _sysSetSrv.GetSystemValByVarId("pos_cross_jc", "0");
                            if (currentBranchTradeType == "3" && pos_cross_jc == "1")
                            {
                                search_sql.AppendFormat(" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = '0000' and trade_type != '1' and trade_type!='8') ");
                            }
                            else
                                search_sql.AppendFormat(" AND left(t2.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                        search_sql.Append(" AND 1=2");
                }
            }
            // The clause comes before GROUP BY, so sheets are filtered before they are aggregated.
            string where = search_sql.Length > 0 ? string.Format(" WHERE 1=1 {0}", search_sql.ToString()) : "";
            string sqlstr = string.Format(sql, where);
            return sqlstr;
        }

        /// <summary>
        /// tot_num is left out of the totals because the query returns it as text that may be a
        /// label; only the money columns are totalled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(tot_money) AS tot_money,SUM(real_money) AS real_money";
        }

        protected override string GetDefaultSort()
        {
            return "sale_man";
        }

        /// <summary>
        /// Builds the parameter list for the placeholders GetSqlString wrote. The key tests here
        /// must stay identical to the ones in that method.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramsList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginD = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    beginD = beginDate.Value;
                paramsList.Add(new SqlParameter("@beginDate", beginD));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // An end date of today or later is capped at time when time is supplied. An
                // earlier end date D, or any end date when time is null, becomes D 23:59:59 so the
                // whole day is included.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endD = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endD = time.Value;
                    }
                    else
                        endD = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramsList.Add(new SqlParameter("@endDate", endD));
            }
            // Text filters get the trimmed value plus %, so an input of "ab" matches any value
            // starting with ab.
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                SqlParameter param = new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20);
                param.Value = conditions["sheet_no"].ToObject<string>().Trim() + "%";
                paramsList.Add(param);
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                SqlParameter param = new SqlParameter("@tel_no", System.Data.SqlDbType.VarChar, 20);
                param.Value = conditions["tel_no"].ToObject<string>().Trim() + "%";
                paramsList.Add(param);
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@server_id", conditions["server_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@server_no", conditions["server_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            return paramsList;
        }
    }
    /// <summary>
    /// Holds one row of the recharge query. tot_num is a string because the SQL returns either a
    /// count in text form or the label. server_type_code carries the raw type code alongside the
    /// looked-up server_id.
    /// </summary>
    public class RptJCQuerySaleManRechargeSumDTO:BaseReportDTO
    {
        /// <summary>
        /// 业务员编号
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// 业务员名称
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 计次服务编号
        /// </summary>
        public string server_id { get; set; }

        /// <summary>
        /// 服务名称
        /// </summary>
        public string server_name { get; set; }

        /// <summary>
        /// 次数
        /// </summary>
        public string tot_num { get; set; }

        /// <summary>
        /// 储值金额
        /// </summary>
        public decimal? tot_money { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal? real_money { get; set; }

        /// <summary>
        /// 类型编码
        /// </summary>
        public string server_type_code { get; set; }
    }
}
