/*
 * Fills price fields on stock-order items from price lookups keyed by type codes "3" and "2", one
 * item at a time or in a batch, and pages through approved sheet numbers for two sheet types. Both
 * price overloads fetch lookup lists first and then copy matching rows onto the items. The sheet
 * query builds a filter list per master table and hands it to the repository, which also reports
 * the total count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quartz.Impl;
using Quartz;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using System.Web;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class KOAppService
    {
        /// <summary>
        /// If the type "3" lookup is empty, the item keeps whatever price fields it already had.
        /// Otherwise price, sale_price and cost_price are set and both amounts are reset to zero.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var priceLst = getItemPriceBase(new List<string>() {item.item_no }, stockNo, "3");
            var salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            var costPriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "3");
            // Only the type "3" list is checked. The sale lookup and the cost
            // lookup use First, so either one throws InvalidOperationException when its row is
            // missing.
            if (priceLst.Any()) {
                item.price=priceLst.First().price;
                item.sale_price = salePriceLst.First().price;
                // The cost is the branch's type "3" price, as price is.
                item.cost_price = costPriceLst.First().price;
                item.cost_amt = 0;
                item.sale_amt = 0;
            }
        }
        public override void CompletePriceInfo(List<KODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Collecting every item number first lets each price type be fetched once for the
            // whole list rather than once per item.
            var itemNoList = items.Select(p => p.item_no).ToList();
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var priceLst = getItemPriceBase(itemNoList, stockNo, "3");
            var salePriceLst = getItemPriceBase(itemNoList, stockNo, "2");

            items.ForEach(p =>
            {
                // First with a predicate throws when an item has no row of that price type. Items
                // that repeat an item number all take the same first matching row.
                p.price = priceLst.First(t => t.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(t => t.item_no == p.item_no).price;
                // The product is rounded by formatting with "f2" and parsing back. For example,
                // price 1.333 and qty 3 give 3.999, then "4.00", then 4.00. If price or qty is
                // null, the product is null, the string is null and Convert.ToDecimal returns 0.
                p.price_amt = Convert.ToDecimal((p.price * p.qty)?.ToString("f2"));
                p.sale_amt = Convert.ToDecimal((p.sale_price * p.qty)?.ToString("f2"));
            });
        }
        public override bool ImportChoose
        {
            get
            {
                return true;
            }
        }
        #region    Private Func
        #endregion

        /// <summary>
        /// The sheet type doubles as the trans_no filter value. "AP" reads t_im_sheet_master and
        /// "PI" reads t_pm_sheet_master. Both use the same filters and are ordered by sheet_no.
        /// </summary>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            var result = new List<object>();
            switch (sheetType)
            {
                case "AP":
                    var masterWhere = new List<Expression<Func<t_im_sheet_master, bool>>>()
                    {
                        m => m.trans_no == sheetType
                    };
                    // A null or blank query adds no sheet-number filter.
                    if (!string.IsNullOrWhiteSpace(query))
                        masterWhere.Add(m => m.sheet_no.Contains(query.Trim()));
                    // Only sheets with approve_flag "1" and an order_status of "0", "1", "3" or
                    // null pass. Any other status, such as "2", is excluded.
                    masterWhere.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                    // The repository applies the filter list and paging, and it sets total through
                    // the out parameter.
                    IQueryable<t_im_sheet_master> queryMaster = this.Repository.Query<t_im_sheet_master, string>(
                        masterWhere,
                        m => m.sheet_no, false, pageIndex, pageSize, out total);
                    result = Convert2SheetNoDTO(queryMaster);
                    break;
                case "PI":
                    var pMasterWhere = new List<Expression<Func<t_pm_sheet_master, bool>>>()
                    {
                        m => m.trans_no == sheetType
                    };
                    if (!string.IsNullOrWhiteSpace(query))
                        pMasterWhere.Add(m => m.sheet_no.Contains(query.Trim()));
                    pMasterWhere.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                    IQueryable<t_pm_sheet_master> pQueryMaster = this.Repository.Query<t_pm_sheet_master, string>(
                        pMasterWhere,
                        m => m.sheet_no, false, pageIndex, pageSize, out total);
                    result = Convert2SheetNoDTO(pQueryMaster);
                    break;
                // Any other sheet type returns an empty list. Total must still be assigned because
                // it is an out parameter.
                default:
                    total = 0;
                    break;
                    
            }
            return result;
        }
    }
}
