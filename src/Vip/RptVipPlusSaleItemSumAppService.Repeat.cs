/*
 * Gives the VIP-member item summary report its totals expression, SQL parameters and default order
 * for BaseReportAppService. GetParams emits one SqlParameter per present, non-blank condition
 * under the name GetSqlString uses. Text becomes a trimmed prefix pattern with '%', dates are
 * widened to whole days, and the min_money and max_money bounds are passed as decimals.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.DTO.Vip;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleItemSumAppService : BaseReportAppService<RptVipPlusSaleItemSumDTO>
    {
        private IVipSettingService _sysVipSet;//vip设置服务接口

        public RptVipPlusSaleItemSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Totals over the summary rows; sale_qty and sale_money must equal the aliases of the
        /// summary query's outer SELECT.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// A condition counts only if its key exists and its trimmed value is non-empty, mirroring
        /// the tests that decide which predicates GetSqlString writes.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // Lower bound used only when the date conversion yields null.
                DateTime sb = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    sb = (DateTime)date;
                }
                ps.Add(new SqlParameter("@beginDate", sb));
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // Upper bound used only when the end date converts to null.
                DateTime se = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    // Example: an end date before today becomes that day at 23:59:59. An end date
                    // of today or later uses time, unless time is null, in which case it too
                    // becomes 23:59:59.
                    if (DateTime.Compare(((DateTime)date), DateTime.Now.Date) >= 0 && time != null)
                    {
                        se = (DateTime)time;
                    }
                    else
                    {
                        // Midnight plus 23h 59m 59s, so the inclusive <= covers the whole day.
                        se = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ps.Add(new SqlParameter("@endDate", se));
            }

            // The trimmed value plus '%' makes a prefix pattern for LIKE; e.g. "01" matches
            // "0101".
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !String.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            // oper_id and sale_man match the operator and salesperson recorded on each sale line
            // by prefix.
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            // "0" and blank both mean no lower bound. The test is textual, so "0.00" is not "0"
            // and is passed as a bound of zero.
            if (conditions.ContainsKey("min_money") && !String.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim())
                && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // Converted to decimal so the comparison with the summed sale_money is numeric.
                ps.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            // Same rule for the upper bound: "0" means no maximum, so an upper bound of exactly
            // zero can be requested only as text such as "0.00".
            if (conditions.ContainsKey("max_money") && !String.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim())
                && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                ps.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            // Prefix for the selling branch's class code.
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            return ps;
        }

        /// <summary>
        /// Items with the largest sales amount first when no sort is requested.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }
}
