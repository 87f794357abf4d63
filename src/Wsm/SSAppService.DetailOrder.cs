/*
 * Supplies the detail-row hooks of the SSAppService partial class: a stock-quantity lookup for
 * reference items, sort-key selection for detail rows both as a query expression over
 * t_wm_sheet_detail entities and as an in-memory delegate over SSDetailDTO objects, and the
 * DTO-to-entity mapping used when detail rows are built. Each sort override starts from the base
 * class's choice and replaces it only for the column keys it recognises.
 */
using EVMETOR.ESHOP5.Domain.Common;
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService
    {
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The branch comes only from queryParams; loginBranchNo is not read here. When the
            // "branchNo" key is absent, an empty string is passed on to the stock lookup.
            var branchNo = queryParams.ContainsKey("branchNo")?Convert.ToString(queryParams["branchNo"]):"";
            // The result overwrites obj.stock_qty in place; nothing is returned.
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
        }

        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Unrecognised keys, including null, fall through the switch and keep the base
            // expression, so the base class decides the default ordering.
            var result = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    // Each case wraps the column in a single-member anonymous object so the
                    // lambda's body is an object-typed expression that can still be translated as
                    // a query sort key.
                    result = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    result = e => new { e.valid_price };
                    break;
                case "order_qty":
                    result = e => new { e.order_qty };
                    break;
                case "large_qty":
                    result = e => new { e.large_qty };
                    break;
                case "tax":
                    result = e => new { e.tax };
                    break;
                case "cost_price":
                    result = e => new { e.cost_price };
                    break;
                case "send_qty":
                    result = e => new { e.send_qty };
                    break;
                case "sale_price":
                    result = e => new { e.sale_price };
                    break;
                case "num1":
                    result = e => new { e.num1 };
                    break;
                case "come_num":
                    result = e => new { e.come_num };
                    break;
                case "produce_date":
                    result = e => new { e.produce_date };
                    break;
                case "valid_date":
                    result = e => new { e.valid_date };
                    break;
            }
            return result;
        }
        protected override Func<SSDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // This is a compiled delegate run over DTOs already in memory, so it can sort on
            // fields such as item_clsname, item_brandname or place_name that the entity-level
            // expression above does not offer. Keys not listed keep the base delegate.
            var result = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    // Value-typed fields are boxed to object by these lambdas, so comparisons rely
                    // on the default comparison of the boxed values.
                    result = e => e.sale_price;
                    break;
                case "valid_price":
                    result = e => e.valid_price;
                    break;
                case "sale_amt":
                    result = e => e.sale_amt;
                    break;
                case "send_qty":
                    result = e => e.send_qty;
                    break;
                case "item_barcode":
                    result = e => e.item_barcode;
                    break;
                case "stock_type":
                    result = e => e.stock_type;
                    break;
                case "num1":
                    result = e => e.num1;
                    break;
                case "total_qty":
                    result = e => e.total_qty;
                    break;
                case "orgi_price":
                    result = e => e.orgi_price;
                    break;
                case "orgi_amt":
                    result = e => e.orgi_amt;
                    break;
                case "item_clsno":
                    result = e => e.item_clsno;
                    break;
                case "item_clsname":
                    result = e => e.item_clsname;
                    break;
                case "item_brand":
                    result = e => e.item_brand;
                    break;
                case "item_brandname":
                    result = e => e.item_brandname;
                    break;
                case "main_supcust":
                    result = e => e.main_supcust;
                    break;
                case "base_price":
                    result = e => e.base_price;
                    break;
                case "place_no":
                    result = e => e.place_no;
                    break;
                case "place_name":
                    result = e => e.place_name;
                    break;
                case "package_ratio":
                    result = e => e.package_ratio;
                    break;
            }
            return result;
        }
        protected override t_wm_sheet_detail CreateDetail(string sheetNo, SSDetailDTO dto)
        {
            // sheet_no is taken from the sheetNo argument rather than from the DTO, so every row
            // created for one call belongs to the same sheet.
            return new t_wm_sheet_detail()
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
                cost_price=dto.cost_price,
                package_ratio=dto.package_ratio
            };
        }
    }
}
