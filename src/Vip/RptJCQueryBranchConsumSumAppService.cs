/*
 * Builds a per-branch, per-service summary of stored-value consumption, with signed counts and
 * amounts. GetSqlString joins the consumption rows to their stored sheets, branches and service
 * definitions. It fills the {0} slot with a WHERE clause built from the optional filters and the
 * operator's branch scope. Branch scoping can read the pos_cross_jc system setting. GetParams adds
 * one parameter for each filter that GetSqlString used, checking the same conditions.
 * RptJCQueryBranchConsumSumDTO holds one grouped row, and its properties carry the query's column
 * aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 金储门店消费汇总表
    /// </summary>
    public class RptJCQueryBranchConsumSumAppService : BaseReportAppService<RptJCQueryBranchConsumSumDTO>
    {
        /// <summary>
        /// 实现基类方法，获取具体报表SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string strSql = string.Empty;
            // The server_id column is the code_name of the first type 'JC' base code matching the
            // sheet's server_type_code, or null if none matches. Counts and amounts are multiplied
            // by +1 for sale_way 'A' and by -1 otherwise before summing. The service join accepts
            // a definition whose branch_no is 'ALL' for any sheet branch, or otherwise only for
            // the sheet's own branch. Grouping also uses t3.server_no and t2.server_type_code, so
            // two services sharing a name stay in separate rows.
            strSql = @"
                    
                            select  isnull(t1.branch_no,'') branch_no,isnull(t4.branch_name,'') branch_name,t3.server_name,
		                            (SELECT top 1 t_bd_base_code.code_name FROM t_bd_base_code WHERE ( t_bd_base_code.type_no ='JC' )and  t_bd_base_code.code_id = t2.server_type_code) server_id,
		                            sum((case when t1.sale_way='A' then 1 else -1 end) * t1.consume_count) tot_num,
                                    sum((case when t1.sale_way='A' then 1 else -1 end) * t1.consume_amt) real_money
                            from    t_rm_vip_stored_saleflow t1 
		                            inner join t_rm_vip_stored t2 on t1.sheet_no = t2.sheet_no
                                    inner join t_bd_branch_info t4 on t1.branch_no = t4.branch_no
                                    left join t_rm_saleman c on c.sale_id = t1.sale_man
		                            left join t_rm_vip_storedInfo t3 on t2.server_no = t3.server_no and t2.branch_no=(CASE t3.branch_no WHEN 'ALL' THEN t2.branch_no ELSE t3.branch_no END)
                                    {0}
                          group by isnull(t1.branch_no,''),isnull(t4.branch_name,''),t3.server_name,t3.server_no,t2.server_type_code";
            
            StringBuilder sbWhere = new StringBuilder();
            // Always appended first, so the builder is never empty and the WHERE prefix below is
            // always produced.
            sbWhere.Append(" AND t1.sale_way='A' ");//起用销售单
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // This report filters on approve_date, checked against @beginDate and @endDate
                // from GetParams.
                sbWhere.Append(" AND t1.approve_date >= " + " @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t1.approve_date <= " + " @endDate ");
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // Like the other text filters here, this is a LIKE prefix match: GetParams appends
                // % to the trimmed input, so '138' matches every number starting 138.
                sbWhere.Append(" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t1.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t2.tel_no LIKE @tel_no");
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                // This filters on the service definition's server_id, not on the server_id output
                // column, which holds a code_name.
                sbWhere.Append(" AND t3.server_id LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t1.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t1.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t1.sale_man LIKE @sale_man");
            }
            // The grant string is inserted below as raw SQL text inside IN(...) or after =, so it
            // must already read as valid SQL in those positions.
            string branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001") //非系统管理员
            {
                // With branch 0000 and an area login, an empty grant string adds no branch
                // restriction. Branch 0000 without an area login is not restricted at all.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        sbWhere.Append(" and left(t1.branch_no,4) in (" + branchStr + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // A branch other than 0000 with an empty grant string gets AND 1=2, so the
                    // report returns nothing.
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        // For trade type '1', the first four characters of branch_no must name a
                        // branch headed by the granted branch, or the granted branch itself when
                        // its trade_type is '1'.
                        if (currentBranchTradeType == "1")
                        {
                            sbWhere.AppendFormat(" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchStr);
                        }
                        else
                        {
                            //2014-04-02 跨门店金储
                            string crossBranchJc = _sysSetSrv.GetSystemValByVarId("pos_cross_jc", "0", true);
                            // The cross-branch setting defaults to "0". It widens scope only for
                            // trade type '3' when the setting is "1". In that case the grant
                            // string is ignored, and rows may come from any branch headed by 0000
                            // whose trade_type is neither '1' nor '8'.
                            if (currentBranchTradeType == "3" && crossBranchJc == "1")//virtual cust_no='0000'可用所有分店业务
                            {
                                sbWhere.AppendFormat(" AND left(t1.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = '0000' and trade_type != '1' and trade_type!='8') ");
                            }
                            else
                            {
                                // Otherwise the first four characters of branch_no must equal the
                                // granted branch.
                                sbWhere.AppendFormat(" AND left(t1.branch_no,4)={0}", branchStr);
                            }
                        }

                    }
                    else sbWhere.Append(" AND 1=2");
                }
            }
            // 1=1 lets every collected clause begin with AND. The result replaces {0} in strSql.
            string strWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string reStr = string.Format(strSql, strWhere);
          
            return reStr;
        }

        protected override string GetSumSqlString()
        {
            // Totals cover the signed consumption count and amount columns.
            return "SUM(tot_num) AS tot_num,SUM(real_money) AS real_money";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// 报表SQL对应参数。
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time">当天查询的实际结束时间</param>
        /// <returns></returns>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pList = new List<SqlParameter>();
            DateTime? currentDate;
            // Each parameter is added under the same non-blank check that GetSqlString uses for
            // its clause, so every placeholder in the final SQL has a value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                currentDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used as the lower bound when the date text converts to no value.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (currentDate.HasValue)
                {
                    beginDate = currentDate.Value;
                }
                pList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                currentDate = conditions["endDate"].ToObject<DateTime?>();
                // Used as the upper bound when the end date converts to no value.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (currentDate.HasValue)
                {
                    //大于等于当前系统日期
                    if (DateTime.Compare(currentDate.Value, DateTime.Now.Date) >= 0  && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        //在查询结束时间加23小时、59分、59秒
                        endDate = currentDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                pList.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // The trailing % turns the trimmed input into a prefix pattern for the LIKE
                // clause.
                pList.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Typed explicitly as VarChar of size 20. The untyped parameters below take their
                // type from the string value, which SqlClient infers as NVarChar.
                SqlParameter sp = new SqlParameter("@sheet_no", SqlDbType.VarChar, 20);
                sp.Value = conditions["sheet_no"].ToObject<string>().Trim() + "%";
                pList.Add(sp);
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                // Same explicit VarChar(20) typing as sheet_no, with the % suffix for the prefix
                // match.
                SqlParameter sp = new SqlParameter("@tel_no", SqlDbType.VarChar, 20);
                sp.Value = conditions["tel_no"].ToObject<string>().Trim() + "%";
                pList.Add(sp);
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                // Matched against t3.server_id in the query.
                pList.Add(new SqlParameter("@server_id", conditions["server_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@server_no", conditions["server_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed branch prefix plus % matches every branch_no that starts with it.
                pList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            return pList;
        }
    }

    /// <summary>
    /// 金储门店消费汇总表DTO
    /// </summary>
    public class RptJCQueryBranchConsumSumDTO : BaseReportDTO
    {
        /// <summary>
        /// Backing fields for one grouped row. Their properties match the aliases branch_no,
        /// branch_name, server_id, server_name, tot_num and real_money.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        /// <summary>
        /// Receives the code_name looked up from base codes of type 'JC', not the service
        /// definition's server_id.
        /// </summary>
        private string _server_id;
        private string _server_name;
        /// <summary>
        /// Nullable because a signed sum over a group can come back null from the database.
        /// </summary>
        private int? _tot_num;
        private decimal? _real_money;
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
        /// 服务类别
        /// </summary>
        public string server_id
        {
            get { return _server_id; }
            set { _server_id = value; }
        }
        /// <summary>
        /// 服务名称
        /// </summary>
        public string server_name
        {
            get { return _server_name; }
            set { _server_name = value; }
        }
        /// <summary>
        /// 消费次数
        /// </summary>
        public int? tot_num
        {
            get { return _tot_num; }
            set { _tot_num = value; }
        }
        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? real_money
        {
            get { return _real_money; }
            set { _real_money = value; }
        }
       
    }
}
