/*
 * Builds the inputs for a historical purchase-price report on top of a generic purchase-report
 * base class. It supplies no summary SQL, sorts by item number, and turns the JSON filter
 * conditions into SQL parameters. The grid-column control adds the two price columns only for
 * operators holding a price-viewing right. The DTO declares the columns each report row carries.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// RptHistoricalPriceAppService历史价报表
    /// </summary>
    public partial class RptHistoricalPriceAppService : BasePurchaseReportAppService<RptHistoricalPriceDTO>
    {
        /// <summary>
        /// An empty string means this report supplies no summary query text.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Rows are ordered by ascending item number when no other sort is given.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no asc";
        }

        /// <summary>
        /// Each condition becomes a parameter only when its key is present and its trimmed text is
        /// non-empty, so an omitted filter adds no parameter at all. The parameter list therefore
        /// varies in length with the filters actually supplied.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback is kept only if the non-empty text converts to a null DateTime;
                // otherwise the parsed value is used as is.
                DateTime tempBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (temp.HasValue) tempBeginDate = temp.Value;
                parameters.Add(new SqlParameter("@beginDate", tempBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var temp = conditions["endDate"].ToObject<DateTime?>();
                // This far-future fallback applies only when the non-empty end date converts to
                // null.
                DateTime tempEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (temp.HasValue)
                {
                    // When resourceFrom is "news", the end date always becomes the end of that
                    // day. For any other value, or when resourceFrom is absent, an end date of
                    // today or later is replaced by the supplied time if there is one. For
                    // example, an end date of today with time given uses that moment, while
                    // yesterday's date gives yesterday at 23:59:59.
                    if (conditions.ContainsKey("resourceFrom") && !string.IsNullOrEmpty(conditions["resourceFrom"].ToObject<string>().Trim()))
                    {
                        if (conditions["resourceFrom"].ToObject<string>().Trim() != "news")
                        {
                            //如果查询结束日期大于等于今天，则直接当前时间
                            if (DateTime.Compare(temp.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                            {
                                tempEndDate = time.Value;
                            }
                            else
                            {
                                // For a date-only value at midnight, this yields 23:59:59 of that
                                // day, so the whole day is included. A value that already carries
                                // a time of day is pushed later by the same amount.
                                tempEndDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                            }
                        }
                        else
                        {
                            tempEndDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                    else
                    {
                        //如果查询结束日期大于等于今天，则直接当前时间
                        if (DateTime.Compare(temp.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        {
                            tempEndDate = time.Value;
                        }
                        else
                        {
                            tempEndDate = temp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                parameters.Add(new SqlParameter("@endDate", tempEndDate));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Appending '%' (the SQL wildcard for any trailing characters) makes the trimmed
                // item number act as a prefix. The branch, category and area filters below are
                // built the same way.
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string value = conditions["supcust_no"].ToObject<string>().Trim();
                // A value beginning with '[' and containing ']' is treated as a bracketed code.
                // The text between the leading '[' and the first ']' is used exactly, with no
                // wildcard; for example, "[S01]Name" gives "S01". Any other value becomes a prefix
                // pattern.
                if (value.IndexOf('[') == 0 && value.Contains('[') && value.Contains(']'))
                {
                    value = value.Substring(1, value.IndexOf(']') - 1);
                    parameters.Add(new SqlParameter("@supcust_no", value));
                }
                else
                {
                    parameters.Add(new SqlParameter("@supcust_no", value + "%"));
                }
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                // Unlike the other text filters, the order-man value is passed exactly, with no
                // wildcard appended.
                parameters.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim()));
            }
            return parameters;
        }
    }

    /// <summary>
    /// 历史价报表DTO
    /// </summary>
    public class RptHistoricalPriceDTO : BaseReportDTO
    {
        /// <summary>
        /// 供应商
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 货名
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 进价
        /// </summary>
        public decimal? valid_price { get; set; }
        /// <summary>
        /// 档案进价
        /// </summary>
        public decimal? price { get; set; }
    }


    /// <summary>
    /// 历史价报表表格设置
    /// </summary>
    public class RptHistoricalPriceGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 根据用户权限处理表格列
        /// </summary>
        /// <param name="operId">操作员Id</param>
        /// <param name="cols">表格列</param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The two price columns are built here with display order 6 and 7. Both use the
            // "price" formatter, are right-aligned, sortable, visible and printable.
            var validPriceCol = new t_sys_grid_column_setting { flag = "RptHistoricalPrice", field = "valid_price", title = "进价", width = 150, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, editable = "", operId = "" };
            var priceCol = new t_sys_grid_column_setting { flag = "RptHistoricalPrice", field = "price", title = "档案进价", width = 150, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, editable = "", operId = "" };

            // Either the SeePrice or the Hidden_DefinePrice right adds both price columns, and the
            // method returns after the first match. Without either right, cols is left unchanged,
            // so the purchase price and the file purchase price stay off the grid.
            OperGrantService service = new OperGrantService();
            List<PriceGrantType> priceRights = service.GetPriceRights(operId);
            //如果是查看进价权限或显示进价
            if (priceRights.Contains(PriceGrantType.SeePrice))
            {
                cols.Add(validPriceCol);
                cols.Add(priceCol);
                return;
            }
            if (priceRights.Contains(PriceGrantType.Hidden_DefinePrice))
            {
                cols.Add(validPriceCol);
                cols.Add(priceCol);
                return;
            }
        }
    }


}
