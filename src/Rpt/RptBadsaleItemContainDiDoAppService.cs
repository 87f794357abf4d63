/*
 * Overrides three hooks of BaseReportAppService for RptBadsaleItemDTO rows: the SQL fragment that
 * totals stock quantity, sales quantity, sales amount and profit, the default sort column, and the
 * SQL parameter list built from the request's condition dictionary. GetParams always emits the
 * date range, both filter strings, @as_iedate and @an_qty, then adds each optional filter,
 * including branch and branch area, only when its value is present and not blank. The number of
 * parameters therefore depends on the input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptBadsaleItemContainDiDoAppService : BaseReportAppService<RptBadsaleItemDTO>
    {
        /// <summary>
        /// 获取统计字段语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Four SUM expressions, each aliased back to its column name, so the totals row
            // carries the same field names as a detail row.
            return "SUM(stock_qty) AS stock_qty,SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }
        /// <summary>
        /// 获取默认的排序列
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
        /// <summary>
        /// 获取查询参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // 初始化数据
            List<SqlParameter> data = new List<SqlParameter>();
            // The earliest and latest bounds, used whenever a date is missing, blank or
            // deserializes to null.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0), endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? dateTemp;
            // 非必要条件部分直接设null可以优化速度
            #region ---------------------------必要条件部分------------------------------------
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dateTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (dateTemp != null) beginDate = (DateTime)dateTemp;
            }
            data.Add(new SqlParameter("@as_bdate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dateTemp = conditions["endDate"].ToObject<DateTime?>();
                if (dateTemp != null)
                {
                    // An end date of today or later, when the caller passed time, is replaced by
                    // that exact moment; otherwise the end becomes 23:59:59 on the given day, so a
                    // past day D covers all of D up to its last second.
                    if (DateTime.Compare((DateTime)dateTemp, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        endDate = ((DateTime)conditions["endDate"].ToObject<DateTime?>()).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            data.Add(new SqlParameter("@as_edate", endDate));
            // ifilter and nfilter are read without a ContainsKey check, so a request missing
            // either key throws KeyNotFoundException.
            data.Add(new SqlParameter("@as_ifilter", conditions["ifilter"].ToObject<string>().Trim()));
            data.Add(new SqlParameter("@as_nfilter", conditions["nfilter"].ToObject<string>().Trim()));
            if (conditions.ContainsKey("Day") && !string.IsNullOrEmpty(conditions["Day"].ToObject<string>().Trim()))
            {
                // Day counts back from now: Day = 30 sends the date 30 days before today as a
                // yyyy-MM-dd string; a non-numeric Day makes int.Parse throw.
                int i = int.Parse(conditions["Day"].ToObject<string>());
                DateTime date = DateTime.Now.AddDays(-i);
                data.Add(new SqlParameter("@as_iedate", date.ToString("yyyy-MM-dd")));
            }
            else
            {
                // Without Day the parameter is still sent, set to tomorrow's date as text.
                data.Add(new SqlParameter("@as_iedate", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")));
            }
            if (!conditions.ContainsKey("an_qty") || string.IsNullOrEmpty(conditions["an_qty"].ToObject<string>().Trim()))
            {
                // A blank or absent quantity still sends @an_qty, typed BigInt with a DBNull
                // value.
                data.Add(new SqlParameter("@an_qty", SqlDbType.BigInt) { Value = DBNull.Value });
            }
            else
            {
                // A filled quantity goes through Convert.ToInt32 and is sent as an int, so a value
                // that cannot convert to an int throws here.
                data.Add(new SqlParameter("@an_qty", Convert.ToInt32(conditions["an_qty"])));
            }
            #endregion ------------------------------必要条件部分------------------------------------
            #region ---------------------------非必要条件部分---------------------------------
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Optional filters are added only when filled; a trailing % turns the code into a
                // prefix pattern, so 01 becomes 01%.
                data.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                data.Add(new SqlParameter("@as_item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                data.Add(new SqlParameter("@as_item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                data.Add(new SqlParameter("@as_item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                data.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                data.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // supcust_no gets no wildcard, so it is passed as the exact trimmed code.
                data.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }
            // day_new counts only when nOnly is "1"; nOnly is read without a ContainsKey check, so
            // a filled day_new without an nOnly key throws KeyNotFoundException.
            if (conditions.ContainsKey("day_new") && !string.IsNullOrEmpty(conditions["day_new"].ToObject<string>().Trim()) && conditions["nOnly"].ToObject<string>().Trim() == "1")
            {
                data.Add(new SqlParameter("@day_new", conditions["day_new"].ToObject<decimal>()));
            }
            #endregion ------------------------------非必要条件部分-----------------------------------
            return data;
        }
    }
}
