using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService
    {
        /// <summary>The items of the query once per item (DistinctQueryableItems over its rows).</summary>
        protected IQueryable<DistinctInnerItemInfo> DistinctQueryableItems(IQueryable<InnerItemInfo> items)
        {
            return DistinctQueryableItems(items.ToList()).AsQueryable();
        }

        /// <summary>The item's purchase, sale and wholesale price and its stock at the branch.</summary>
        protected ReferenceInfoDTO GetItemStockPrice(string itemNo, string branchNo)
        {
            return new POItemService().GetItemStockPrice(itemNo, branchNo, false);
        }

        /// <summary>
        /// GetItemStockPrice for one batch (logistics barcode) of the item: the stock is that of the
        /// batch at the branch (t_im_barcode_stock).
        /// </summary>
        protected ReferenceInfoDTO GetItemBatchStockPrice(string itemNo, string itemBarcode, string branchNo)
        {
            ReferenceInfoDTO result = GetItemStockPrice(itemNo, branchNo);
            result.stock_qty = Repository.t_im_barcode_stock
                .Where(s => s.branch_no == branchNo && s.item_no == itemNo && s.item_barcode == itemBarcode)
                .Sum(s => s.stock_qty) ?? 0m;
            return result;
        }
    }
}
