/*
 * Builds the wholesale sheet list report. GetSqlString joins each sheet master row to its branch
 * name, customer/supplier name and confirming operator name, then appends a WHERE clause for each
 * non-blank filter. GetParams creates the matching SqlParameter values by testing the same
 * condition keys the same way, so the two methods must change together whenever a filter is added
 * or renamed. GetSumSqlString and GetDefaultSort give the totals select list and the default
 * ordering. BatchDeliverStatus separately writes one delivery status onto many sheets inside a
 * single database transaction.
 */
using Newtonsoft.Json.Linq;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// The select aliases below are named to match the properties of RptWholesaleQueryDTO.
    /// </summary>
    public class RptWholesaleQueryAppService : BaseReportAppService<RptWholesaleQueryDTO>
    {
        /// <summary>
        /// Of the caller context only currentBranchNo is used, and only when no branch_no filter is
        /// supplied.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // oper_name and confirm_manName both come from the operator joined on confirm_man, so
            // they carry the same value. The left joins keep sheets whose branch, customer or
            // operator row is missing, with nulls in those name columns.
            string result = @"select 
                                mt.sheet_no,
                                mt.approve_flag as approved,
                                bar.branch_name,
                                sup.sup_name,
                                mt.sheet_amt,
                                sysoper.oper_name,
                                mt.oper_date,
                                sysoper.oper_name as confirm_manName,
                                mt.audit_status,
                                isnull(mt.delivery_status,0) as delivery_status,
                                mt.memo
                            from t_wm_sheet_master as mt
                            left JOIN t_bd_branch_info as bar on bar.branch_no=mt.branch_no
                            LEFT JOIN t_bd_supcust_info as sup on sup.supcust_no=mt.supcust_no
                            left join t_sys_operator as sysoper on sysoper.oper_id=mt.confirm_man ";
            //查询条件
            StringBuilder strWhere = new StringBuilder(@"WHERE  mt.trans_no = 'SO' ");
            // A filter is added only when its key is present and its trimmed text is non-empty;
            // GetParams uses the identical test, so every placeholder appended here gets a
            // parameter. The fixed trans_no = 'SO' clause means only sheets of that type are ever
            // listed.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                strWhere.Append(@" AND mt.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                strWhere.Append(@" AND mt.oper_date <= @endDate ");
            }
            // sheet_no, memo and branch_no use LIKE because GetParams appends % to their values,
            // which turns them into prefix matches.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim())) {
                strWhere.Append(@" AND mt.sheet_no like @sheet_no ");
            }
            if (conditions.ContainsKey("oper") && !string.IsNullOrEmpty(conditions["oper"].ToObject<string>().Trim())) {
                strWhere.Append(@" AND mt.confirm_man = @oper ");
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim())) {
                strWhere.Append(@" AND mt.memo like @memo ");
            }
            // A null delivery_status compares as 0, the same default the select list shows.
            if (conditions.ContainsKey("delivery_status") && !string.IsNullOrEmpty(conditions["delivery_status"].ToObject<string>().Trim())) {
                strWhere.Append(@" AND isnull(mt.delivery_status,0) = @delivery_status ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                strWhere.Append(@" AND mt.branch_no like @branch_no ");
            }
            else {
                // Without an explicit branch filter the caller's own branch number becomes a
                // prefix match, unless it is "0000", which adds no branch restriction. The value
                // is spliced into the text, so single quotes are doubled: "01" gives like '01%',
                // and a null branch gives like '%'.
                if (currentBranchNo!="0000")
                    strWhere.Append(@" AND mt.branch_no like  '" + (currentBranchNo ?? string.Empty).Replace("'", "''") + "%' ");
            }
            result += strWhere.ToString();
            return result;
        }

        protected override string GetSumSqlString()
        {
            // Totals select list: only sheet_amt is summed, while delivery_status and approved are
            // fixed to '-1' instead of being aggregated.
            return @" '-1' AS delivery_status,
                      '-1' AS approved,
                      SUM(sheet_amt) AS  sheet_amt";
        }

        protected override string GetDefaultSort()
        {
            // Default ordering is newest oper_date first.
            return @" oper_date desc";
        }

        /// <summary>
        /// Builds parameters for exactly the placeholders GetSqlString appended, using the same key
        /// and blank checks.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the begin date converts to null, 1900-01-01 is used, so the lower bound then
                // excludes nothing realistic.
                DateTime rq = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) {
                    rq = beginDate.Value;
                }
                sqlParameterList.Add(new SqlParameter("@beginDate", rq));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime rq = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue) {
                    // When the end date is today or later and time was supplied, that exact moment
                    // is the upper bound. Otherwise 23:59:59 is added to the parsed value, so a
                    // date-only end date covers its whole day. A null conversion leaves
                    // 9999-01-01.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue) {
                        rq = time.Value;
                    }
                    else {
                        rq = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParameterList.Add(new SqlParameter("@endDate", rq));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim())) {
                // Dashes are removed and % is appended, so "AB-12" matches sheet numbers starting
                // with "AB12".
                string sheet_no = conditions["sheet_no"].ToObject<string>().Trim().Replace("-", "");
                sqlParameterList.Add(new SqlParameter("@sheet_no", sheet_no+"%"));
            }
            if (conditions.ContainsKey("oper") && !string.IsNullOrEmpty(conditions["oper"].ToObject<string>().Trim())) {
                sqlParameterList.Add(new SqlParameter("@oper", conditions["oper"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim())) {
                sqlParameterList.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("delivery_status") && !string.IsNullOrEmpty(conditions["delivery_status"].ToObject<string>().Trim())) {
                sqlParameterList.Add(new SqlParameter("@delivery_status", conditions["delivery_status"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                sqlParameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return sqlParameterList;
        }

        /// <summary>
        /// Sets delivery_status to status on each listed sheet inside one transaction. On any
        /// exception the whole batch is rolled back, message receives the full exception text, and
        /// false is returned. An empty list commits nothing and returns true, and a null sheet
        /// number is sent as an empty string.
        /// </summary>
        public bool BatchDeliverStatus(List<string> sheetnoList, string status, out string message)
        {
            message = string.Empty;

            var dbContextTransaction = Repository.Database.BeginTransaction();
            try {
                foreach (string sheetNo in sheetnoList) {
                    string sql = "update t_wm_sheet_master set delivery_status=@status where sheet_no=@sheet_no;";
                    Repository.Database.ExecuteSqlCommand(sql, new SqlParameter("@status", status), new SqlParameter("@sheet_no", sheetNo ?? string.Empty));
                }
                dbContextTransaction.Commit();
            }
            catch(Exception ex) {
                message = ex.ToString();
                dbContextTransaction.Rollback();
                return false;
            }
            return true;

        }
    }
}
