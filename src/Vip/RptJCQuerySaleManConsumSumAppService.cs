/*
 * Builds a salesperson summary of counted-service consumption flows. GetSqlString picks one of two
 * grouped queries over t_rm_vip_stored_saleflow and fills its {0} slot with a WHERE clause built
 * from the request conditions and the caller's branch rights. GetParams supplies the named
 * parameters that clause uses, and it tests each condition key exactly as GetSqlString does, so
 * every @name in the SQL has a matching SqlParameter; a key added to one method must be added to
 * the other. RptJCQuerySaleManConsumSumDTO receives one result row.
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
    public class RptJCQuerySaleManConsumSumAppService : BaseReportAppService<RptJCQuerySaleManConsumSumDTO>
    {
        /// <summary>
        /// Returns the complete SQL with the WHERE clause merged in. querytype decides who a flow
        /// is credited to: "sale" uses the sale_man stored on each flow row, and any other
        /// non-empty value uses the sale_id of the member who owns the card.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string query_type = string.Empty;
            if (conditions.ContainsKey("querytype") && !string.IsNullOrEmpty(conditions["querytype"].ToObject<string>().Trim()))
            {
                query_type = conditions["querytype"].ToObject<string>().Trim();
            }
            // A missing or blank querytype falls back to the flow-based query, and only the exact
            // text "sale" selects it.
            if (string.IsNullOrEmpty(query_type))
                query_type = "sale";
            string sql = string.Empty;

            if (query_type == "sale")
            {
                // Results are grouped by salesperson, name, service name and service type code.
                // The output server_id is not a service number: it is the first code_name in
                // t_bd_base_code of type JC whose code_id equals the sheet's server_type_code. In
                // the t3 join, a storedInfo row with branch_no 'ALL' matches any branch; any other
                // storedInfo row matches only the sheet's own branch.
                sql = @" 
                    select  isnull(t1.sale_man,'') sale_man,isnull(c.sale_name,'') sale_name,t3.server_name,
		                    (SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id = t2.server_type_code) server_id,
		                    sum((case when t1.sale_way='A' then 1 else -1 end) * t1.consume_count) tot_num,
                            sum((case when t1.sale_way='A' then 1 else -1 end) * t1.consume_amt) real_money
                    from    t_rm_vip_stored_saleflow t1 
		                    inner join t_rm_vip_stored t2 on t1.sheet_no = t2.sheet_no
                            inner join t_bd_branch_info t4 on t1.branch_no = t4.branch_no
                            left join t_rm_saleman c on c.sale_id = t1.sale_man
		                    left join t_rm_vip_storedInfo t3 on t2.server_no = t3.server_no and t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END)
                            {0}
                  group by isnull(t1.sale_man,''),isnull(c.sale_name,''),t3.server_name,t2.server_type_code";
            }
            else
            {
                // This query has the same shape, but the salesperson comes from t_rm_vip_info
                // through the sheet's card_id. The inner join drops flows whose card has no member
                // row.
                sql = @" 
                    select  isnull(b.sale_id,'') as sale_man,isnull(c.sale_name,'') sale_name,t3.server_name,
		                    (SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id = t2.server_type_code) server_id,
		                    sum((case when t1.sale_way='A' then 1 else -1 end) * t1.consume_count) tot_num,
                            sum((case when t1.sale_way='A' then 1 else -1 end) * t1.consume_amt) real_money
                    from    t_rm_vip_stored_saleflow t1 
		                    inner join t_rm_vip_stored t2 on t1.sheet_no = t2.sheet_no
                            inner Join t_rm_vip_info b on b.card_id = t2.card_id
                            inner join t_bd_branch_info t4 on t1.branch_no = t4.branch_no
                            left join t_rm_saleman c on c.sale_id = b.sale_id
		                    left join t_rm_vip_storedInfo t3 on t2.server_no = t3.server_no and t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END)
                            {0}
                  group by  isnull(b.sale_id,''),isnull(c.sale_name,''),t3.server_name,t2.server_type_code";
            }
            // The sale_way 'A' filter is appended first, so the builder is never empty and the
            // WHERE clause below is always produced. Every later filter starts with AND so that it
            // follows the 1=1 seed.
            StringBuilder search_sql = new StringBuilder();
            search_sql.Append(" AND t1.sale_way='A' ");
            // Each filter is added only when its key exists and its trimmed value is non-empty.
            // Text filters use LIKE because GetParams appends % to the value, which gives a prefix
            // match.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t1.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t1.approve_date <= @endDate ");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t1.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.tel_no LIKE @tel_no");
            }
            // This filter checks t3.server_id, the storedInfo column, not the server_id output
            // column looked up from t_bd_base_code.
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t3.server_id LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t1.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                search_sql.Append(" AND t1.oper_id LIKE @oper_id");
            }
            // The salesperson filter has to use the same source column as the chosen query,
            // because alias b exists only in the member-based query.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                if (query_type == "sale")
                {
                    search_sql.Append(" AND t1.sale_man LIKE @sale_man");
                }
                else
                {
                    search_sql.Append(" AND b.sale_id LIKE @sale_man");
                }
            }

            // Branch rights: operator 1001 and non-area logins at branch 0000 are not restricted.
            // Area logins at 0000 are limited to grantBranch only when grantBranch is non-empty.
            // Every other branch with an empty grantBranch gets 1=2, which returns no rows.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (isAreaLogin && currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch is written into the SQL text as it stands, not passed as a
                        // parameter, so its contents must already be valid SQL for this IN list.
                        search_sql.Append(" and left(t1.branch_no,4) in (" + grantBranch + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Trade type 1 sees flows from branches whose branch_header equals
                        // grantBranch, plus grantBranch itself when its trade_type is 1.
                        if (currentBranchTradeType == "1")
                        {
                            search_sql.AppendFormat(" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            // The pos_cross_jc system value defaults to "0". When the trade type
                            // is 3 and the value is "1", flows from every branch under header 0000
                            // whose trade_type is neither 1 nor 8 are visible. Otherwise a flow
                            // matches only when the first four characters of its branch_no equal
                            // grantBranch.
                            string pos_cross_jc = _sysSetSrv.GetSystemValByVarId("pos_cross_jc", "0");
                            if (currentBranchTradeType == "3" && pos_cross_jc == "1")
                            {
                                search_sql.AppendFormat(" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = '0000' and trade_type != '1' and trade_type!='8') ");
                            }
                            else
                                search_sql.AppendFormat(" AND left(t1.branch_no,4)={0}", grantBranch);

                        }
                    }
                    else
                        search_sql.Append(" AND 1=2");
                }
            }
            // The clause fills the {0} slot, which comes before GROUP BY in both queries, so flow
            // rows are filtered before they are summed.
            string where = search_sql.Length > 0 ? string.Format(" WHERE 1=1 {0}", search_sql.ToString()) : "";
            string sqlstr = string.Format(sql, where);
            return sqlstr;
        }

        /// <summary>
        /// Both totals are numeric in this report, so the count and the amount can each be summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(tot_num) AS tot_num,SUM(real_money) AS real_money";
        }

        /// <summary>
        /// Each query aliases its salesperson column as sale_man, so this sort column works for
        /// both query types.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_man";
        }

        /// <summary>
        /// Builds the parameters for the filters GetSqlString wrote. time is the moment used to cap
        /// an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramsList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A beginDate that converts to null falls back to a fixed early date, so the >=
                // test excludes nothing.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginD = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    beginD = beginDate.Value;
                paramsList.Add(new SqlParameter("@beginDate", beginD));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endD = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later is replaced by time when time is supplied, so
                    // the range stops at that moment. An earlier end date D, or any end date when
                    // time is null, becomes D 23:59:59 so the whole day is included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endD = time.Value;
                    }
                    else
                        endD = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                paramsList.Add(new SqlParameter("@endDate", endD));
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // The trimmed value gets % appended; for example, an input of "ab" becomes "ab%"
                // and matches any name starting with ab.
                paramsList.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // sheet_no and tel_no are sent as VarChar of size 20. The other text parameters
                // take their type from the string value.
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
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            return paramsList;
        }
    }

    /// <summary>
    /// Holds one grouped row of the consumption query; its property names match the SQL column
    /// aliases. tot_num is int? because the query returns a summed count.
    /// </summary>
    public class RptJCQuerySaleManConsumSumDTO : BaseReportDTO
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
        public int? tot_num { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal? real_money { get; set; }
    }
}
