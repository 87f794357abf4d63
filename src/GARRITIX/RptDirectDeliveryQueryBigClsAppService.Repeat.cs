/*
 * Supplies the sum-row expression, default sort column and SQL parameters for the direct-delivery
 * report grouped by item class, as overrides of BaseReportAppService. GetParams turns each
 * present, non-blank posted condition into one named parameter. The sum list names output columns
 * of the report's query, so both must stay in step with the query text that refers to these @names
 * and aliases.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Ord.Contract;
using EVMETOR.ESHOP5.Domain.Ord.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Utility;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity.WX;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class RptDirectDeliveryQueryBigClsAppService
        : BaseReportAppService<RptDirectDeliveryQueryClassDTO>
    {
        /// <summary>
        /// Each aggregate runs over the report query's rows, so every name must be a column alias
        /// of that query. tax_amt arrives already signed, so dispatched tax lowers the total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        protected override string GetDefaultSort()
        {
            // Fallback ordering by out-branch code when the caller gives no sort.
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,
            Nullable<DateTime> time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // A condition counts only when its key exists and its text is non-blank after
            // trimming; otherwise no parameter is added, and the query must not reference it.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                Nullable<DateTime> beginDate = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                // A null conversion leaves this fixed early floor as the lower bound.
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    begin = (DateTime)beginDate;
                paras.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                Nullable<DateTime> endDate = conditions["endDate"].ToObject<Nullable<DateTime>>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // Worked cases: an end date of today or later, with time supplied, uses time
                    // itself and so cuts the range at that moment. An earlier end date, or no
                    // time, becomes that day at 23:59:59 so the whole day is included. A null
                    // conversion keeps the far-future ceiling.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = (DateTime)time;
                    }
                    else
                    {
                        end = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Code filters get a trailing % for prefix matching with LIKE: " 0012 " becomes
                // "0012%".
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("m_branch_clsno") && !string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@m_branch_clsno", conditions["m_branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                // trade_type is matched exactly, so no wildcard is appended.
                paras.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }
            return paras;
        }

        private ISysSettingService sysSetSrv = new SysSettingService();
    }
}
