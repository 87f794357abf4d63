/*
 * Overrides the same three BaseReportAppService hooks for RptBadsaleItemNoBranchDTO rows: a totals
 * fragment over stock quantity, sales quantity, sales amount and profit, item_no as the default
 * sort, and a parameter list built from the condition dictionary. Its GetParams matches the
 * branch-aware service step for step, except that it never reads branch_no or branch_area, so
 * those keys are ignored even when present.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptBadsaleItemNoBranchAppService : BaseReportAppService<RptBadsaleItemNoBranchDTO>
    {
        /// <summary>
        /// 获取统计字段语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The four summed columns are the decimal? totals of RptBadsaleItemNoBranchDTO,
            // aliased to the same names.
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
            // Default bounds for an absent, blank or null date, so @as_bdate and @as_edate are
            // always sent.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0), endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? dateTemp;
            // 非必要条件部分直接设null可以优化速度
            #region ---------------------------必要条件部分------------------------------------
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that deserializes to null leaves the 1900 default in place.
                dateTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (dateTemp != null) beginDate = (DateTime)dateTemp;
            }
            data.Add(new SqlParameter("@as_bdate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dateTemp = conditions["endDate"].ToObject<DateTime?>();
                if (dateTemp != null)
                {
                    // For today or a later day with time supplied, the end is that moment; for an
                    // earlier day D, or with no time, it is D plus 23:59:59.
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
            // Both filter strings are mandatory keys; a missing one throws, and a JSON null makes
            // Trim throw.
            data.Add(new SqlParameter("@as_ifilter", conditions["ifilter"].ToObject<string>().Trim()));
            data.Add(new SqlParameter("@as_nfilter", conditions["nfilter"].ToObject<string>().Trim()));
            if (conditions.ContainsKey("Day") && !string.IsNullOrEmpty(conditions["Day"].ToObject<string>().Trim()))
            {
                // With Day = 7 the parameter is the date seven days before now in yyyy-MM-dd form;
                // a blank Day falls back to tomorrow's date.
                int i = int.Parse(conditions["Day"].ToObject<string>());
                DateTime date = DateTime.Now.AddDays(-i);
                data.Add(new SqlParameter("@as_iedate", date.ToString("yyyy-MM-dd")));
            }
            else
            {
                data.Add(new SqlParameter("@as_iedate", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")));
            }
            // An absent or blank quantity is sent as a BigInt-typed DBNull; a filled one is sent
            // as an int from Convert.ToInt32, which throws on a value it cannot convert.
            if (!conditions.ContainsKey("an_qty") || string.IsNullOrEmpty(conditions["an_qty"].ToObject<string>().Trim()))
            {
                // An empty quantity is still passed as @an_qty, typed BigInt with a DBNull value.
                data.Add(new SqlParameter("@an_qty", SqlDbType.BigInt) { Value = DBNull.Value });
            }
            else
            {
                data.Add(new SqlParameter("@an_qty", Convert.ToInt32(conditions["an_qty"])));
            }
            #endregion ------------------------------必要条件部分------------------------------------
            #region ---------------------------非必要条件部分---------------------------------
            // Each optional code filter is trimmed and given a trailing %, so class code 10 is
            // passed as 10%; blank ones add no parameter.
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
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The supplier code is the one optional string filter sent without a wildcard.
                data.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }
            // day_new is read as a decimal and added only when nOnly equals "1"; any other nOnly
            // value drops it.
            if (conditions.ContainsKey("day_new") && !string.IsNullOrEmpty(conditions["day_new"].ToObject<string>().Trim()) && conditions["nOnly"].ToObject<string>().Trim() == "1")
            {
                data.Add(new SqlParameter("@day_new", conditions["day_new"].ToObject<decimal>()));
            }
            #endregion ------------------------------非必要条件部分-----------------------------------
            return data;
        }
    }
}
