/*
 * Supplies the sum-row expression, default sort and SQL parameters for the per-sheet
 * direct-delivery report, as overrides of BaseReportAppService. GetParams turns each present,
 * non-blank posted condition into a named parameter that the report's query text refers to. The
 * sum list names that query's output columns, including the split receipt and dispatch tax.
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
    public class RptDirectDeliveryQuerySheetHoriAppService
        : BaseReportAppService<RptDirectDeliveryQuerySheetHoriDTO>
    {
        /// <summary>
        /// tax_amt_sh carries receipt tax as a positive value and tax_amt_fh carries dispatch tax
        /// as a negative one, so adding the two totals gives the net.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt_sh) AS tax_amt_sh
					,SUM(tax_amt_fh) AS tax_amt_fh";
        }

        protected override string GetDefaultSort()
        {
            // Fallback ordering by out-branch code.
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,
            Nullable<DateTime> time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // A condition is used only when its key exists and its trimmed text is non-blank.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                Nullable<DateTime> beginDate = conditions["beginDate"].ToObject<Nullable<DateTime>>();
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
                    // Worked: an end date of today or later with time supplied uses time itself.
                    // An earlier date, or no time, becomes that day at 23:59:59. A null conversion
                    // keeps the far-future ceiling.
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
                // Prefix match for LIKE: " 0012 " becomes "0012%".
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
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // trans_no is matched exactly, so it gets no wildcard.
                paras.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // One sheet_no pattern serves both the sheet number and voucher number
                // comparisons.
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
                paras.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }
            return paras;
        }

        private ISysSettingService sysSetSrv = new SysSettingService();
    }
}
