/*
 * Builds a stored-value card payment-detail report: it turns a dictionary of JSON filter values
 * and the caller's login context into a SQL query, plus the matching SqlParameter list.
 * GetSqlString adds a clause for each filled-in filter, and GetParams adds the parameter with the
 * same name under the same test, so the two must be changed together. Operators other than "1001"
 * also get card-type and branch scope clauses built from vip settings, grant branches and system
 * values. InsertLog writes an export entry to the operator log, and GetSubString trims that log's
 * text to a width limit.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip {

    /// <summary>
    /// 消费付款日志查询 报表AppService
    /// </summary>
    public class RptSaveComsumPayDetailAppService : BaseReportAppService<RptSaveComsumPayDetailDTO> {

        /// <summary>
        /// Created once in the constructor; its IsVipManageByAreaActive result sets the card-type
        /// scope in GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptSaveComsumPayDetailAppService() {
            this._sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
            #region sql
            // The {0} placeholder is replaced with the whole WHERE clause at the end. cons_amt
            // keeps consumption rows positive and negates the other oper_des value. A refund of 50
            // becomes -50, so summing gives the net amount, and a NULL consum_amt counts as 0.
            var sql = @"
 SELECT  a.card_id ,
        a.card_no ,
        a.vip_name ,b.remain_amt,
        LEFT(b.branch_no, 4) AS branch_no ,
        dbo.fn_get_branch_name(LEFT(b.branch_no, 4)) AS branch_name ,
        a.card_type ,
        ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
        b.flow_no ,
        ( CASE b.oper_des
            WHEN '储值卡消费' THEN ISNULL(b.consum_amt, 0)
            ELSE -1 * ISNULL(b.consum_amt, 0)
          END ) AS cons_amt ,
        b.oper_id ,
        b.ope_date AS oper_date ,
        b.oper_des AS memo,
            dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS fakabranch_no 
FROM    t_rm_vip_info a ,
        t_rm_vip_savelist b,
		t_bd_branch_info bd 
{0}";
            StringBuilder stb = new StringBuilder();
            // These three join and type conditions are appended unconditionally. Without them the
            // three-table FROM would cross-join every row.
            stb.Append(" AND a.card_id = b.card_id");
            stb.Append(" AND a.branch_no = bd.branch_no");
            stb.Append(" AND ( b.oper_des = '储值卡消费' OR b.oper_des = '储值卡金额返还')");
            // Each optional filter is added only when its key is present and its trimmed value is
            // non-empty. GetParams applies the same test, so every @name written here has a
            // parameter.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim())) {
                stb.Append(" AND b.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim())) {
                stb.Append(" AND b.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim())) {
                stb.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim())) {
                stb.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<String>().Trim())) {
                stb.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<String>().Trim())) {
                stb.Append(" AND b.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim())) {
                stb.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("fakabranch_no") && !String.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<String>().Trim())) {
                stb.Append(" AND a.branch_no LIKE @fakabranch_no");
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<String>().Trim())) {
                stb.Append(" AND a.mobile = @mobile");
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())) {
                // Limits transaction branches to those whose branch_clsno matches the prefix
                // pattern; GetParams appends the % to @branch_clsno.
                stb.Append(" AND b.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=b.branch_no and branch_clsno like @branch_clsno)");
            }

            // Only operator "1001" skips the scope clauses below and sees every row that matches
            // the filters.
            if (currentOperId != "1001") {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // With sale_flag true, rows are limited to cards with the given sale_id, and the
                // card-type and issuing-branch scoping in the else branch is skipped.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>()) {
                    stb.Append(" and( a.sale_id = @sale_id ) ");
                }
                else {
                    // A non-empty result is pasted into an IN (...) list as-is, so it must already
                    // be a SQL value list.
                    string vipTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Area login at branch "0000": the card-type list wins; otherwise the first
                    // four characters of the issuing branch must be in grantBranch. If neither is
                    // set, "1=2" returns no rows. Branch "0000" without area login gets no clause
                    // here.
                    if (currentBranchNo == "0000" && isAreaLogin) {
                        if (!string.IsNullOrEmpty(vipTypes))
                            stb.Append(" and a.card_type in (" + vipTypes + ") ");
                        else {
                            if (!string.IsNullOrEmpty(grantBranch))
                                stb.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            else
                                stb.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000") {
                        if (!string.IsNullOrEmpty(vipTypes))
                            stb.Append(" and a.card_type in (" + vipTypes + ") ");
                        else {
                            // For trade type "1", grantBranch is used as a single value in
                            // "branch_header =" and "branch_no =", not as a list.
                            if (currentBranchTradeType == "1") {
                                // conditions must contain IsVipOnly here, because the dictionary
                                // indexer throws when the key is absent. "0" also admits cards
                                // from branches with isviponly '0'.
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                    stb.Append(" AND ( bd.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                else
                                    stb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else {
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                    stb.Append(" AND bd.isviponly='0'");
                                else {
                                    // IsVipOnly other than "0" needs both an isviponly '1' branch
                                    // and an issuing branch inside grantBranch.
                                    stb.Append(" AND bd.isviponly='1'");
                                    stb.Append(" AND a.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin)) {
                    // The transaction branch (b.branch_no) is scoped when vip_otherbranch_qty is
                    // "0" or IsVipOnly is "1". IsVipOnly is read only when the setting differs
                    // from "0", because || short-circuits.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<String>().Trim() == "1") {
                        if (!string.IsNullOrEmpty(grantBranch)) {
                            if (currentBranchTradeType == "1")
                                stb.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            else
                                stb.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                            stb.Append(" AND 1=2");
                    }
                }
            }

            // stb always holds at least the three join conditions, so a WHERE clause is always
            // produced; "1=1" lets every clause start with AND.
            string sWhere = stb.Length > 0 ? string.Format(" WHERE 1=1 {0}", stb.ToString()) : "";
            string strSql = string.Format(sql, sWhere);
            #endregion
            return strSql;
        }

        protected override string GetSumSqlString() {
            // Aggregates the signed cons_amt column, giving consumption minus refunds over the
            // filtered rows.
            return "SUM(cons_amt) AS cons_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
            List<SqlParameter> list = new List<SqlParameter>();


            //开始查询日期
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim())) {
                // If the value does not convert to a date, 1900-01-01 is used, so the lower bound
                // excludes nothing.
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (_beginDate.HasValue) beginDate = _beginDate.Value;
                list.Add(new SqlParameter("@beginDate", beginDate));
            }
            //结束查询日期
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim())) {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                // Used only when the end value converts to null, making the upper bound
                // practically open.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (_endDate.HasValue) {
                    // An end date of today or later, when the caller supplies time, uses that
                    // exact moment as the bound. Any other end date is extended to 23:59:59 of
                    // that day, so its whole last day is included.
                    if (DateTime.Compare(_endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue) {
                        endDate = time.Value;
                    }
                    else {
                        endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                list.Add(new SqlParameter("@endDate", endDate));
            }


            //卡号
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim())) {
                var card_id = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                // The trailing % makes LIKE a prefix match: "12" matches card ids starting with
                // "12". The parameter is declared VarChar(20).
                card_id.Value = conditions["card_id"].ToObject<String>().Trim() + "%";
                list.Add(card_id);
            }

            //卡号
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim())) {
                var card_no = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                card_no.Value = conditions["card_no"].ToObject<String>().Trim() + "%";
                list.Add(card_no);
            }
            //卡种类型
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty((conditions["card_type"].ToObject<String>().Trim() + "%"))) {
                // Unlike the neighbouring LIKE filters, no % is appended here, so a.card_type LIKE
                // matches the value as given.
                list.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<String>().Trim()));
            }
            //售卡机构
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim())) {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            //办卡机构
            if (conditions.ContainsKey("fakabranch_no") && !String.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<String>().Trim())) {
                list.Add(new SqlParameter("@fakabranch_no", conditions["fakabranch_no"].ToObject<String>().Trim() + "%"));
            }
            //收银员
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<String>().Trim())) {
                list.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<String>().Trim() + "%"));
            }
            //客户手机号
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<String>().Trim())) {
                var mobile = new SqlParameter("@mobile", SqlDbType.VarChar, 20);
                // No wildcard is added, matching the "=" comparison GetSqlString uses for mobile.
                mobile.Value = conditions["mobile"].ToObject<String>().Trim();
                list.Add(mobile);
            }

            //分公司
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())) {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            //营业员
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>()) {
                // A missing sale_id key yields "", which matches only cards whose sale_id is an
                // empty string.
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : "";
                list.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }

            return list;
        }

        protected override string GetDefaultSort() {
            // Newest operations first, by the oper_date alias from the select list.
            return "oper_date desc";
        }

        /// <summary>
        /// Does nothing unless the open_sysfile_log setting is on. On failure the exception text is
        /// written to err and the transaction is rolled back, so callers learn of errors only
        /// through err.
        /// </summary>
        public void InsertLog(string OperId, string LoginBranchNo, ref string err) {
            ISysSettingService _sysSetting = new SysSettingService();
            bool isOpen = _sysSetting.ShowSysVarId("open_sysfile_log");
            if (!isOpen)
                return;
            var description = string.Format("用户{0}，登录机构{1}在储值查询-付款明细进行了导出操作", OperId, LoginBranchNo);
            // amountList stays empty, so modify_values is always stored as "".
            string amountList = "";
            var setTableName = "t_rm_vip_info";
            StringBuilder sqlBld = new StringBuilder();
            sqlBld.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
            sqlBld.AppendFormat(@") values (");
            sqlBld.Append("@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
            sqlBld.AppendFormat(") ");
            // The single insert runs in its own transaction: it is committed on success and rolled
            // back in the catch.
            var ctx = Repository.Database.BeginTransaction();
            try {
                Repository.Database.ExecuteSqlCommand(sqlBld.ToString(),
                    new SqlParameter("@oper_date", DateTime.Now),
                    new SqlParameter("@oper_id", OperId ?? ""),
                    new SqlParameter("@computer_name", System.Environment.MachineName.ToUpper()),
                    new SqlParameter("@trans_no", "储值查询-导出"),
                    new SqlParameter("@branch_no", LoginBranchNo ?? ""),
                    new SqlParameter("@description", description),
                    new SqlParameter("@memo", "后台数据库日志"),
                    new SqlParameter("@modify_type", "U"),
                    new SqlParameter("@modify_values", GetSubString(amountList, 30)),
                    new SqlParameter("@table_name", setTableName));
                ctx.Commit();
            } catch (Exception ex) {
                err = ex.ToString();
                ctx.Rollback();
            }
        }
        private string GetSubString(string str, int length) {
            var content = str;
            int charCount = 0;
            int newlen = 0;
            for (int i = 0; i < content.Length; i++) {
                if (Regex.IsMatch(content.Substring(i, 1), "[\\u4e00-\\u9fa5]+")) {
                    charCount += 2;
                }
                else {
                    charCount++;
                }
                // newlen counts only the characters that fit within length, so the Substring below
                // never includes the character that overflowed.
                if (charCount <= length) {
                    newlen++;
                }
                if (charCount > length) {
                    return content.Substring(0, newlen) + "..";
                }
            }
            return content;
        }

    }
}
