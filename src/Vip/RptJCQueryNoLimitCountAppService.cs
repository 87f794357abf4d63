/*
 * Builds the stored-count card report for the base report service. GetSqlString fills the select's
 * single {0} placeholder with a WHERE clause made of fixed filters, optional user filters and
 * branch-scope rules. GetParams supplies a SqlParameter for each optional filter, so both methods
 * must test the same condition keys in the same way. GetSumSqlString and GetDefaultSort give the
 * totals and ordering. HandleExportDatas replaces coded flags with display labels before export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    #region DTO
    /// <summary>
    /// Report service typed on RptJCQueryNoLimitCountDTO; the select aliases its columns
    /// (used_count, recharge_branch_no, recharge_date and so on) to that DTO's property names.
    /// </summary>
    public class RptJCQueryNoLimitCountAppService : BaseReportAppService<RptJCQueryNoLimitCountDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
                   string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // used_count is tot_num minus ret_num, so a card with tot_num 10 and ret_num 3 reports
            // 7. A branch_no of 'ALL' gets a fixed label in place of a joined branch name, and
            // sale_man_name comes from a per-row subquery.
            string sqlString = @" 
  select distinct t2.sheet_no,t2.cust_no,t2.cust_name,
		(t2.tot_num-t2.ret_num) as used_count,
		t3.server_no,t3.server_name,t2.Real_money as real_money,
	    t2.Ret_num as ret_num,t2.tel_no,t2.memo,t3.stored_flag,t2.branch_no as recharge_branch_no,
        --t4.branch_name as recharge_branch_name,
        case t2.branch_no when 'ALL' then '所有分店' else t4.branch_name end as recharge_branch_name,
        t2.valid_date,t2.sale_man,
		sale_man_name = (select sale_name from t_rm_saleman where sale_id = t2.sale_man ),t2.approve_date as recharge_date,
		t_sys_operator.oper_id,
		t_sys_operator.oper_name,
		t2.approve_flag
  from  t_rm_vip_stored t2 left join t_rm_vip_storedinfo t3 on t2.server_no = t3.server_no
									left join t_sys_operator on t2.oper_id = t_sys_operator.oper_id
      left join t_bd_branch_info t4 on t2.branch_no = t4.branch_no
 {0}";
            StringBuilder sb = new StringBuilder();
            // Approval codes 0, 1 and 2 are the same codes that HandleExportDatas turns into
            // labels.
            sb.Append(" AND t2.approve_flag in ('0','1','2')");
            //只有储值储次的可以进入查询 
            sb.Append(" and t3.stored_flag!='0' and t3.stored_flag!='5' ");
            // Because 'N'='N' is always true, this clause admits every valid_date.
            sb.Append(" and (t2.valid_date<=CONVERT(VARCHAR(10),DATEADD(MONTH,1,GETDATE()),121) OR 'N'='N')");

            // A filter is added only when its key exists and its trimmed value is non-empty;
            // GetParams repeats this exact test so each @name here has a matching parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t2.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t2.approve_date <= @endDate ");
            }
            // The LIKE filters become prefix matches because GetParams appends % to their values.
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t2.cust_name LIKE @cust_name");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t2.sheet_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t2.tel_no LIKE @tel_no");
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t3.server_id LIKE @server_id");
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t2.server_no LIKE @server_no");
            }
            if (conditions.ContainsKey("stored_flag") && !string.IsNullOrEmpty(conditions["stored_flag"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t3.stored_flag LIKE @stored_flag");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t2.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t2.oper_id LIKE @oper_id");
            }

            // The granted branch list is computed before the operator check, even though only the
            // non-1001 branch uses it.
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips both the salesperson filter and every branch-scope restriction.
            if (currentOperId != "1001")
            {
                // Limits rows to one salesperson; GetParams adds @sale_id whenever sale_flag is
                // true.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    sb.Append(" and( t2.sale_man = @sale_id ) ");
                }

                // Head-office login (0000) by area compares the first four characters of branch_no
                // with the granted list; an empty list adds no branch limit at all.
                if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        sb.Append(" and left(t2.branch_no,4) in (" + branchNos + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // For a store login, an empty granted list falls to the else below, which
                    // appends 1=2 so no rows come back.
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        // Trade type 1 sees branches whose header is the granted value, plus a
                        // trade-type-1 branch with that number.
                        if (currentBranchTradeType == "1")
                        {
                            sb.AppendFormat(" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )",
                        branchNos);
                        }
                        else
                        {
                            // Reads system setting pos_cross_jc with default "0".
                            var pos_cross_jc = _sysSetSrv.GetSystemValByVarId("pos_cross_jc", "0", true);

                            // Trade type 3 with pos_cross_jc set to "1" widens scope to every
                            // branch under header 0000 except trade types 1 and 8.
                            if (currentBranchTradeType == "3" && pos_cross_jc == "1")
                            {
                                sb.AppendFormat(" AND left(t2.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = '0000' and trade_type != '1' and trade_type!='8') ");
                            }
                            else
                            {
                                // Otherwise the store sees only rows whose first four branch_no
                                // characters equal the granted value.
                                sb.AppendFormat(" AND left(t2.branch_no,4)={0}", branchNos);
                            }
                        }
                    }
                    else
                        sb.Append(" AND 1=2");
                }
            }

            // sb always holds the fixed clauses by now, so the WHERE branch is the one taken.
            string preWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            // string.Format treats braces as placeholders, so any literal brace added to the SQL
            // template must be doubled.
            string sqlString_ = string.Format(sqlString, preWhere);

            return sqlString_;

        }

        protected override string GetSumSqlString()
        {
            // Totals use the select's aliases, real_money and used_count.
            return @"SUM(real_money) AS real_money,SUM(used_count) AS used_count ";
        }

        protected override string GetDefaultSort()
        {
            // Sorts by sheet_no as text, descending.
            return "sheet_no desc";
        }

        /// <summary>
        /// time is an optional upper bound used to cap an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> prams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                //开卡日期
                DateTime? tempBeginData = conditions["beginDate"].ToObject<DateTime?>();
                // A begin value that converts to null falls back to 1900-01-01.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempBeginData != null)
                    beginTime = (DateTime)tempBeginData;
                prams.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                //开卡日期
                DateTime? tempEndData = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempEndData != null)
                {
                    // When the end date is today or later and time is given, time is the bound;
                    // otherwise the bound becomes 23:59:59 of the chosen day, so an end date at
                    // midnight still includes that whole day.
                    if (DateTime.Compare((DateTime)tempEndData, DateTime.Now.Date) >= 0 && time.HasValue)
                        endTime = (DateTime)time;
                    else
                        endTime = ((DateTime)tempEndData).AddHours(23).AddMinutes(59).AddSeconds(59);

                }
                prams.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("cust_name") && !string.IsNullOrEmpty(conditions["cust_name"].ToObject<string>().Trim()))
            {
                // Prefix match: an input of "Li" becomes "Li%".
                prams.Add(new SqlParameter("@cust_name", conditions["cust_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Declared VarChar of size 20; the appended % counts toward that size.
                SqlParameter prammm = new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20);
                prammm.Value = conditions["sheet_no"].ToObject<string>().Trim() + "%";
                prams.Add(prammm);
            }
            if (conditions.ContainsKey("tel_no") && !string.IsNullOrEmpty(conditions["tel_no"].ToObject<string>().Trim()))
            {
                SqlParameter prammm = new SqlParameter("@tel_no", System.Data.SqlDbType.VarChar, 20);
                prammm.Value = conditions["tel_no"].ToObject<string>().Trim() + "%";
                prams.Add(prammm);
            }
            if (conditions.ContainsKey("server_id") && !string.IsNullOrEmpty(conditions["server_id"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@server_id", conditions["server_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("server_no") && !string.IsNullOrEmpty(conditions["server_no"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@server_no", conditions["server_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("stored_flag") && !string.IsNullOrEmpty(conditions["stored_flag"].ToObject<string>().Trim()))
            {
                // No % is appended, so the LIKE on stored_flag acts as an equality test unless the
                // value itself holds wildcards.
                prams.Add(new SqlParameter("@stored_flag", conditions["stored_flag"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                prams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id yields an empty-string parameter, which matches only rows with
                // an empty sale_man.
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : "";
                prams.Add(new SqlParameter("@sale_id", saleId));
            }
            return prams;

        }


        /// <summary>
        /// Calls the base handling first, then rewrites stored_flag and approve_flag on each row in
        /// place.
        /// </summary>
        protected override void HandleExportDatas(List<RptJCQueryNoLimitCountDTO> lst)
        {
            base.HandleExportDatas(lst);
            //卡类型
            string stored_flag = "", approve_flag = "";
            foreach (RptJCQueryNoLimitCountDTO dto in lst)
            {
                // Reset on every row so a code with no case, null included, becomes an empty
                // string instead of the previous row's label.
                stored_flag = "";
                switch (dto.stored_flag)
                {
                    case "0":
                        stored_flag = "普通卡";
                        break;
                    case "1":
                        stored_flag = "月卡";
                        break;
                    case "2":
                        stored_flag = "季卡";
                        break;
                    case "3":
                        stored_flag = "年卡";
                        break;
                    case "4":
                        stored_flag = "半年卡";
                        break;

                }

                dto.stored_flag = stored_flag;

                approve_flag = "";
                // Maps approval codes 0, 1 and 2 to unaudited, audited and returned labels; any
                // other code becomes empty.
                switch (dto.approve_flag)
                {
                    
                    case "0":
                        approve_flag = "未审核";
                        break;
                    
                    case "1":
                        approve_flag = "已审核";
                        break;
                    
                    case "2":
                        approve_flag = "已退单";
                        break;
                    
                }
                dto.approve_flag = approve_flag;
            }
        }
    }
    #endregion

    #region DTO
    /// <summary>
    /// One row per stored-count card sheet; stored_flag and approve_flag carry raw codes from SQL
    /// until HandleExportDatas swaps in labels. recharge_date uses the full date-time converter,
    /// while valid_date uses the year-month-day converter.
    /// </summary>
    public class RptJCQueryNoLimitCountDTO : BaseReportDTO
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 顾客编号
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 顾客名称
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 卡类型
        /// </summary>
        public string stored_flag { get; set; }


        /// <summary>
        /// 储值卡编号
        /// </summary>
        public string server_no { get; set; }
        /// <summary>
        /// 储值卡名称
        /// </summary>
        public string server_name { get; set; }
        /// <summary>
        /// 剩余次数
        /// </summary>
        public int ret_num { get; set; }
        /// <summary>
        /// 已消费次数
        /// </summary>
        public int used_count { get; set; }

        /// <summary>
        /// 总储值金额
        /// </summary>
        public decimal? real_money { get; set; }
        /// <summary>
        /// 充值门店编号
        /// </summary>
        public string recharge_branch_no { get; set; }
        /// <summary>
        /// 充值门店名称
        /// </summary>
        public string recharge_branch_name { get; set; }
        /// <summary>
        /// 充值时间
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? recharge_date { get; set; }
        /// <summary>
        /// 有效期限
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string tel_no { get; set; }
        /// <summary>
        /// 销售人员
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 销售人员名称
        /// </summary>
        public string sale_man_name { get; set; }
        /// <summary>
        /// 操作员编号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

    #endregion
}
