using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Entity.Interface;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class APAppService
    {
        /// <summary>
        /// The items of an import file when the client chose what its codes are (primaryKey): the codes are
        /// matched on item_no, item_subno and/or the barcodes as the flag says (all of them when it says nothing),
        /// over the items with their place at the branch when a place is required.
        /// </summary>
        private IQueryable<InnerItemInfo> GetInQueryableItemsByPlaces(string stockNo, string curOperId, bool hasPlace, ImportChooseFlag flag, List<string> lstItemNo)
        {
            IQueryable<InnerItemInfo> items = hasPlace ? GetInQueryableItemsWithPlaces(stockNo, curOperId, lstItemNo) : GetInQueryableItems(stockNo, curOperId, lstItemNo);
            if (flag == ImportChooseFlag.None || lstItemNo == null || lstItemNo.Count == 0) return items;
            List<string> codes = lstItemNo.Where(c => c != null).Select(c => c.Trim()).Distinct().ToList();
            bool byNo = (flag & ImportChooseFlag.ItemNo) != 0, bySubNo = (flag & ImportChooseFlag.ItemSubNo) != 0, byBarcode = (flag & ImportChooseFlag.ItemBarcode) != 0;
            return items.Where(i => (byNo && codes.Contains(i.item_no)) || (bySubNo && codes.Contains(i.item_subno)) || (byBarcode && codes.Contains(i.item_barcode)));
        }

        /// <summary>The component split of a saved sheet, as the save hooks hand it the sheet.</summary>
        private bool CombineStaToComponent(ISheetMaster master, List<ISheetDetail> details, ref string msg)
        {
            return CombineStaToComponent((t_im_sheet_master)master, details.Cast<t_im_sheet_detail>().ToList(), ref msg);
        }

        /// <summary>The automatic processing of a saved sheet, as the save hooks hand it the sheet.</summary>
        private bool AutoProcessToComponent(ISheetMaster master, List<ISheetDetail> details, ref string msg)
        {
            return AutoProcessToComponent((t_im_sheet_master)master, details.Cast<t_im_sheet_detail>().ToList(), ref msg);
        }
    }
}
