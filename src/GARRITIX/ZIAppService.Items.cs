using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService
    {
        /// <summary>The item's supplier at the branch (vendor_code) and its type (item_no_type), which the item lookup checks.</summary>
        protected override string ItemSelectColumns
        {
            get { return base.ItemSelectColumns + ", ISNULL(bp.supcust_no, ii.main_supcust) AS vendor_code, ii.combine_sta AS item_no_type"; }
        }

        /// <summary>
        /// An item of the lookup as the sheet takes it: its purchase spec as spec, purchase tax as tax, average cost as
        /// cost price and no price yet.
        /// </summary>
        private ZIItemDTO Convert2ItemDTO_new(ZIItemDTO item)
        {
            item.spec = item.purchase_spec;
            item.tax = item.purchase_tax;
            item.cost_price = item.avg_cost;
            item.pro_code7 = item.pro_code7 ?? "";
            item.pro_code8 = item.pro_code8 ?? "";
            item.pro_code9 = item.pro_code9 ?? "";
            return item;
        }

        /// <summary>The items of the selection list as the sheet takes them (Convert2ItemDTO_new each).</summary>
        private List<ZIItemDTO> Convert2ItemDTO_New(List<ZIItemDTO> items)
        {
            return items.Select(Convert2ItemDTO_new).ToList();
        }

        /// <summary>
        /// The lines of a requisition taken into a transfer receipt: each as a new line, with the stock of the
        /// branch the goods leave (outBranchNo), or of the receiving branch when none is named.
        /// </summary>
        private List<ZIDetailDTO> ConvertVoucher2DetailDTO(IQueryable<t_zm_sheet_detail> details, string inBranchNo, string outBranchNo, string curBranchNo)
        {
            return ConvertVoucher2DetailDTO(details, string.IsNullOrEmpty(outBranchNo) ? inBranchNo : outBranchNo);
        }
    }
}
