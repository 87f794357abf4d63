/*
 * Gives the supplier sales ranking by goods report its grand-total columns, its default sort and
 * SQL parameters taken from the filter conditions. GetParams always emits the two datetime bounds.
 * It adds a prefix LIKE parameter for each non-blank filter among branch, brand, class, area and
 * main supplier. The names must match those in the query's WHERE clause.
 */
using AutoMapper;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Rpt;
using EVMETOR.ESHOP5.Domain.Rpt.Specifications;
using EVMETOR.ESHOP5.Domain.Core.DbOper;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierSaleRankingGoodsAppService : BaseReportAppService<RptSupplierSaleRankingGoodsDTO>
    {
        protected override string GetSumSqlString()
        {
            // The daily quantity is summed directly. The rate is recomputed as total profit over
            // total sales, with 0 when sales total zero. Example: profit 40 on sales 200 gives
            // 0.2.
            return @"SUM(sale_qty) AS sale_qty ,SUM(sale_amt) AS sale_amt,SUM(sale_qty_daily) AS sale_qty_daily,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) AS avg_rate,SUM(kb_sale_amt) AS kb_sale_amt";
        }
        protected override string GetDefaultSort()
        {
            // Rows sort by supplier number by default.
            return "supcust_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            DateTime? nullable;
            // A far-past default keeps the range open below when no begin date is given.
            DateTime? minValue = new DateTime(1900, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                nullable = conditions["beginDate"].ToObject<DateTime?>();
                // If the begin date does not parse, the default is kept.
                minValue = nullable.HasValue ? nullable.GetValueOrDefault() : minValue;
            }
            list.Add(new SqlParameter("@beginDate", minValue));
            // A far-future default keeps the range open above when no end date is given.
            DateTime? maxValue = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                nullable = conditions["endDate"].ToObject<DateTime?>();
                if (nullable.HasValue)
                {
                    DateTime? nullable1 = nullable;
                    DateTime now = DateTime.Now;
                    // When the end date is today or later and a time is supplied, the range ends
                    // at that time instead of at the end of the day.
                    if ((nullable1.HasValue ? nullable1.GetValueOrDefault() >= now.Date : false) && time.HasValue)
                        maxValue = time;
                    else
                    {
                        nullable = conditions["endDate"].ToObject<DateTime?>();
                        DateTime? nullable2 = nullable;
                        // Otherwise the end bound is stretched to 23:59:59 of the given day, so
                        // that day is included in full.
                        maxValue = nullable2.HasValue ? nullable2.GetValueOrDefault().AddHours(23).AddMinutes(59).AddSeconds(59) : maxValue;
                    }
                }
            }
            list.Add(new SqlParameter("@endDate", maxValue));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns the trimmed code into a prefix match. For example, "0102"
                // matches "0102%".
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + '%'));
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim() + '%'));
            }
            // The date bounds are always in the list. The filter parameters appear only when their
            // conditions are non-blank.
            return list;
        }
    }
}
