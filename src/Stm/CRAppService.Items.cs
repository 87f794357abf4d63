using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService
    {
        /// <summary>The items of the query once per item (DistinctQueryableItems over its rows).</summary>
        protected IQueryable<DistinctInnerItemInfo> DistinctQueryableItems(IQueryable<InnerItemInfo> items)
        {
            return DistinctQueryableItems(items.ToList()).AsQueryable();
        }

        /// <summary>The items as count-sheet item rows (Convert2ItemDTO of each).</summary>
        protected List<CRItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            return items.ToList().Select(Convert2ItemDTO).ToList();
        }

        /// <summary>
        /// Whether a scanned item may be counted on the sheet: its item type is not the one the scan
        /// leaves out (filterItemNoType).
        /// </summary>
        protected bool FilterItemNoTypeExpr(InnerItemInfo item, CRItemDTO lookup)
        {
            return item.item_no_type != lookup.filterItemNoType;
        }

        /// <summary>
        /// The lines of a pre-count sheet (t_im_checkrecord_detail) as lines of a count sheet of the
        /// stock-take checkNo: each item with its prices at the stock-take's branch and the stock the
        /// stock-take began with, the quantity of the last count the pre-count holds (m_qty, else
        /// f_qty, else c_qty) and its batch. With a range (operRange "1" items, "2" classes, "3"
        /// brands and their codes in clsBrand, comma separated) only the items inside it are taken.
        /// </summary>
        protected List<CRDetailDTO> ConvertVoucher2DetailDTO(string checkNo, IQueryable<t_im_checkrecord_detail> rows, string operRange, string clsBrand)
        {
            List<t_im_checkrecord_detail> lines = rows.ToList();
            var result = new List<CRDetailDTO>();
            if (lines.Count == 0)
                return result;

            string branchNo = Repository.t_im_check_init.Where(c => c.sheet_no == checkNo).Select(c => c.branch_no).FirstOrDefault();
            List<string> itemNos = lines.Select(l => l.item_no).Distinct().ToList();
            string stockNo = string.IsNullOrEmpty(checkNo) ? branchNo : branchNo + "|" + checkNo;
            Dictionary<string, DistinctInnerItemInfo> items = DistinctQueryableItems(
                    GetAllQueryableItemsForImport(stockNo, null).Where(i => itemNos.Contains(i.item_no)).ToList())
                .ToDictionary(i => i.item_no);

            List<string> codes = (clsBrand ?? string.Empty).Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
            foreach (t_im_checkrecord_detail line in lines)
            {
                DistinctInnerItemInfo item;
                if (!items.TryGetValue(line.item_no, out item) || !InCheckRange(item, operRange, codes))
                    continue;
                CRDetailDTO dto = Convert2TDetailDTO(item);
                dto.item_barcode = line.item_barcode;
                dto.real_qty = line.m_qty ?? line.f_qty ?? line.c_qty ?? 0;
                dto.sale_total = dto.real_qty.GetValueOrDefault(0) * dto.sale_price.GetValueOrDefault(0);
                result.Add(dto);
            }
            return result;
        }

        /// <summary>Whether the item lies inside the stock-take's range (no range: every item).</summary>
        private static bool InCheckRange(DistinctInnerItemInfo item, string operRange, List<string> codes)
        {
            if (codes.Count == 0)
                return true;
            switch (operRange)
            {
                case "1":
                    return codes.Contains(item.item_no);
                case "2":
                    return codes.Any(c => (item.item_clsno ?? string.Empty).StartsWith(c, StringComparison.Ordinal));
                case "3":
                    return codes.Contains(item.item_brand);
                default:
                    return true;
            }
        }
    }
}
