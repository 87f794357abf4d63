/*
 * Gives the report its totals row, its default sort and its SQL parameter values. GetParams turns
 * the request's condition dictionary into named SqlParameters. Their names match the @placeholders
 * that GetSqlString writes for the same keys. The totals expression re-sums the additive columns
 * of the grouped result. @settlement_tax is added only when a settlement_tax condition is given.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Evmetor.Payments;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.Common;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.BasicData.Contract;
using EVMETOR.ESHOP5.Domain.BasicData.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
  public  class RptDirectDeliverySummaryAppService: BaseReportAppService<RptDirectDeliverySummaryDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// Builds the totals row by summing each additive column of the grouped rows. Every name
        /// must match an output alias of the report query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSQL = @"SUM(sale_total) AS sale_total,SUM(mosale_total) AS mosale_total,SUM(misale_total) AS misale_total,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt,SUM(mo_large_qty) AS mo_large_qty,SUM(mi_large_qty) AS mi_large_qty,SUM(settlement_amt) AS settlement_amt";
            return sumSQL;
        }

        /// <summary>
        /// branch_no is an output column of the report query, so it can order the rows.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lst = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                 && (!string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                // A non-blank beginDate that parses to null falls back to the far-past default. A
                // parsed date is used as is, starting at its midnight.
                DateTime? _beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime _beginDate = new DateTime(1900, 1, 1, 0, 0, 0); ;
                if (_beginTime != null) _beginDate = _beginTime.Value;
                lst.Add(new SqlParameter("@beginDate", _beginDate));
            }
            if (conditions.ContainsKey("endDate")
                && (!string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                //前台传值是不包含时分秒
                DateTime? _endTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime _endDate = new DateTime(9999, 1, 1, 0, 0, 0); ;
                // DateTime.Now.Date is today's midnight, so an end date of today compares equal
                // (>= 0). When time is given, the cutoff becomes that exact moment. An earlier end
                // date at midnight becomes 23:59:59 of that same day.
                if (_endTime != null)
                {
                    //日期不早于当天，则可以传入具体时间，比如小时分钟秒，否则是当天23点59分59秒
                    if (DateTime.Compare(_endTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        _endDate = time.Value;
                    }
                    else
                    {
                        _endDate = _endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lst.Add(new SqlParameter("@endDate", _endDate));
            }
            if (conditions.ContainsKey("branch_no")
                && (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // The trailing % turns the LIKE filter into a prefix match, so 01 matches 01, 0101
                // and 010203.
                lst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no")
                && (!string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim())))
            {
                lst.Add(new SqlParameter("@d_branch_no",  conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno")
                && (!string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())))
            {
                lst.Add(new SqlParameter("@branch_clsno",  conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no")
                && (!string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim())))
            {
                lst.Add(new SqlParameter("@sheet_no",  conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no")
                && (!string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())))
            {
                lst.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno")
                && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                lst.Add(new SqlParameter("@item_clsno",  conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand")
                && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                lst.Add(new SqlParameter("@item_brand",  conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("main_supcust")
                && (!string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim())))
            {
                // Supplier and trade type get no wildcard, because the query compares them with =.
                lst.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("trade_type")
                 && (!string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim())))
            {
                lst.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("settlement_tax")
                && (!string.IsNullOrEmpty(conditions["settlement_tax"].ToObject<string>().Trim())))
            {
                // Convert.ToDecimal throws FormatException when the text is not a number, so a bad
                // settlement_tax makes the report fail.
                lst.Add(new SqlParameter("@settlement_tax", Convert.ToDecimal(conditions["settlement_tax"].ToObject<string>().Trim())));
            }
            return lst;
        }
    }
}
