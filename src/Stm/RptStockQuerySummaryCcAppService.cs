/*
 * Supplies the parameter list, totals expression and default sort for an inventory summary report,
 * leaving the main query to BaseReportAppService. GetParams turns the filter dictionary into
 * prefix-match parameters, GetSumSqlString lists the columns summed for the totals row, and
 * GetDefaultSort orders rows by item_no.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 进销存汇总表
    /// </summary>
    public partial class RptStockQuerySummaryCcAppService : BaseReportAppService<RptStockQuerySummaryCcDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();
        protected override string GetSumSqlString()
        {
            // Each SUM keeps its column's name through the AS alias, so the totals row reuses the
            // row column names; prices such as cost_price and sale_price are added across rows,
            // not averaged.
            string sql = @"SUM(stock_qty) AS stock_qty,SUM(cost_price) AS cost_price,SUM(stock_amt) AS stock_amt,
                     SUM(sale_price) AS sale_price,SUM(stock_sale) AS stock_sale
                    ,SUM(jxc_diff_amt) AS jxc_diff_amt,SUM(notax_amt) AS notax_amt,SUM(purchase_qty) AS purchase_qty";
            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();

            // Text filters are added only when the key exists and its trimmed value is non-empty;
            // the value gets a trailing %, so entering 01 yields 01%, which as a LIKE pattern
            // matches any code starting with 01.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("brand_clsno") && !string.IsNullOrEmpty(conditions["brand_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@brand_clsno", conditions["brand_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Numeric bounds are not trimmed; the value must be a non-empty string that converts
            // to a decimal, and it is passed as a decimal without any %.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()) && conditions["stock_less"].ToObject<decimal?>().HasValue)
            {
                ps.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
            }

            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()) && conditions["stock_more"].ToObject<decimal?>().HasValue)
            {
                ps.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
            }
            return ps;
        }

        /// <summary>
        /// Returned as a column name, so it must be one the report's rows contain, as item_no is in
        /// RptStockQuerySummaryCcDTO.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
}
