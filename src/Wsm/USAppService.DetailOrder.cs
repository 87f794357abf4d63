/*
 * Customizes the shared sheet-detail behaviour for this order-sheet service. It fills a reference
 * item's stock quantity from the branch named in the query parameters, maps sort keys to orderings
 * for both database detail rows and in-memory detail DTOs, and builds the detail entity stored for
 * a sheet. The ordering overrides start from the base class's result and replace it only for the
 * keys they list, so any other key keeps the base ordering.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// US订货单服务
    /// </summary>
    public partial class USAppService
    {
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The sheet's branch comes from the "branchNo" query parameter, not from
            // loginBranchNo, which is never read here. A missing key becomes an empty string, and
            // so does a key whose value is null, since Convert.ToString returns an empty string
            // for null.
            var sheetBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            // Overwrites whatever stock_qty the DTO already held with the quantity that
            // getBranchStockQty returns for this item in the sheet's branch.
            obj.stock_qty = getBranchStockQty(obj.item_no, sheetBranchNo);
        }

        /// <summary>
        /// Builds the ordering expression for querying detail rows. Matching is exact and
        /// case-sensitive, so "Tax" gets the base ordering, not the tax column.
        /// </summary>
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base result is the fallback for any key the switch below does not list.
            Expression<Func<t_wm_sheet_detail, object>> orderBy = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    // Each case wraps the single column in an anonymous type, so every branch
                    // yields the same Expression<Func<t_wm_sheet_detail, object>> shape as the
                    // base ordering.
                    orderBy = e => new { e.orgi_price };
                        break;
                case "valid_price":
                    orderBy = e => new { e.valid_price };
                        break;
                case "order_qty":
                    orderBy = e => new { e.order_qty };
                        break;
                case "large_qty":
                    orderBy = e => new { e.large_qty };
                        break;
                case "tax":
                    orderBy = e => new { e.tax };
                        break;
                case "cost_price":
                    orderBy = e => new { e.cost_price };
                        break;
                case "send_qty":
                     orderBy = e => new { e.send_qty };
                        break;
                case "sale_price":
                    orderBy = e => new { e.sale_price };
                        break;
                case "num1":
                     orderBy = e => new { e.num1 };
                        break;
                case "come_num":
                     orderBy = e => new { e.come_num };
                        break;
                case "produce_date":
                    orderBy = e => new { e.produce_date };
                        break;
                case "valid_date":
                    orderBy = e => new { e.valid_date };
                        break;
            }
            return orderBy;
        }

        /// <summary>
        /// Builds the in-memory ordering for detail DTOs. Its key set differs from the entity one:
        /// "tax", "order_qty" and "produce_date" are not listed here and fall back to the base,
        /// while keys such as "sale_amt" and "item_barcode" appear only here.
        /// </summary>
        protected override Func<SSDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            Func<SSDetailDTO, object> orderBy = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    // Value-type fields are boxed to object, so the sort compares them with their
                    // own type's default comparison.
                    orderBy = e => e.sale_price;
                    break;
                case "valid_price":
                    orderBy = e => e.valid_price;
                    break;
                case "sale_amt":
                    orderBy = e => e.sale_amt;
                    break;
                case "send_qty":
                    orderBy = e => e.send_qty;
                    break;
                case "item_barcode":
                    orderBy = e => e.item_barcode;
                    break;
                case "stock_type":
                    orderBy = e => e.stock_type;
                    break;
                case "num1":
                    orderBy = e => e.num1;
                    break;
                case "total_qty":
                    orderBy = e => e.total_qty;
                    break;
                case "orgi_price":
                    orderBy = e => e.orgi_price;
                    break;
                case "orgi_amt":
                    orderBy = e => e.orgi_amt;
                    break;
                case "item_clsno":
                    orderBy = e => e.item_clsno;
                    break;
                case "item_clsname":
                    orderBy = e => e.item_clsname;
                    break;
                case "item_brand":
                    orderBy = e => e.item_brand;
                    break;
                case "item_brandname":
                    orderBy = e => e.item_brandname;
                    break;
                case "main_supcust":
                    orderBy = e => e.main_supcust;
                    break;
                case "base_price":
                    orderBy = e => e.base_price;
                    break;
                case "place_no":
                    orderBy = e => e.place_no;
                    break;
                case "place_name":
                    orderBy = e => e.place_name;
                    break;
                case "package_ratio":
                    orderBy = e => e.package_ratio;
                    break;
            }
            return orderBy;
        }

        /// <summary>
        /// Maps an incoming detail DTO to the row saved under sheetNo. Fields not named in the
        /// initializer keep their type defaults.
        /// </summary>
        protected override t_wm_sheet_detail CreateDetail(string sheetNo, SSDetailDTO dto)
        {
            return new t_wm_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                order_qty = 0,
                come_num = 0,
                memo = dto.memo,
                real_qty = dto.real_qty,
                send_qty = dto.send_qty,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_price = dto.valid_price,
                sale_price = dto.sale_price,
                orgi_price = dto.orgi_price,
                num1 = dto.num1,
                cost_price = dto.cost_price,
                package_ratio = dto.package_ratio
            };
        }
    }
}
