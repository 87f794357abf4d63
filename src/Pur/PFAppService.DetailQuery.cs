/*
 * Part of PFAppService that reads detail rows of one sheet and turns item rows into DTOs.
 * GetInnerDetails filters t_pf_sheet_detail by sheet number, then hands sorting and paging to the
 * repository and reports the unpaged count through total. Convert2ItemDTO projects an item query
 * into PFItemDTO objects, and CreateDetailOrderByExpression maps a column name to a sort key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
	public partial class PFAppService
    {
        protected override List<PFItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection runs inside the query and ToList executes it, so the caller gets a
            // materialised list. A null item_price becomes 0. Some fields are renamed:
            // purchase_spec and purchase_tax go to spec and tax, avg_cost to cost_price, and
            // sale_price to old_saleprice.
            return items.Select(
                item =>
                new PFItemDTO()
                {
                    item_no = item.item_no,
                    item_name = item.item_name,
                    item_rem = item.item_rem,
                    item_supcust = item.item_supcust,
                    item_subno = item.item_subno,
                    item_size = item.item_size,
                    item_price = item.item_price ?? 0,
                    spec = item.purchase_spec,
                    tax = item.purchase_tax,
                    unit_no = item.unit_no,
                    combine_sta = item.combine_sta,
                    valid_days = item.valid_days,
                    pro_code1 = item.pro_code1,
                    pro_code2 = item.pro_code2,
                    pro_code3 = item.pro_code3,
                    pro_code4 = item.pro_code4,
                    pro_code5 = item.pro_code5,
                    pro_code6 = item.pro_code6,
                    stock_type = item.stock_type,
                    price = item.price,
                    cost_price = item.avg_cost,
                    stock_qty = item.stock_qty,
                    place_no = item.place_no,
                    place_name = item.place_name,
                    build_date = item.build_date,
                    old_saleprice = item.sale_price
                }
                ).ToList();
        }



        protected IQueryable<t_pf_sheet_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // The only filter keeps rows whose sheet_no equals sheetNo, so rows from other sheets
            // never reach the paging.
            var expression_filters = new List<Expression<Func<t_pf_sheet_detail, bool>>>
            {
                d => d.sheet_no == sheetNo
            };
            var exporession = this.SortExpression(sort);
            // The sort key is taken from SortExpression, not CreateDetailOrderByExpression. The
            // repository applies asc, pageIndex and pageSize, and sets total.
            var array = this.Repository.Query<t_pf_sheet_detail, object>(expression_filters, exporession, asc,
                pageIndex, pageSize, out total);

            return array;
        }


        protected Expression<Func<t_pf_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            Expression<Func<t_pf_sheet_detail, object>> sort = null;
            // Null, empty or any name other than the three cases leaves sort as null.
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                        // row_id and flow_id are wrapped in an anonymous type, while sheet_no is
                        // returned as the bare value.
                        sort = e => new { e.row_id }; break;
                    case "flow_id":
                        sort = e => new { e.flow_id }; break;
                    case "sheet_no":
                        sort = e => (e.sheet_no); break;
                }
            }
            return sort;
        }
    }
}
