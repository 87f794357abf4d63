/*
 * Adds post-approval stock recording and item lookup helpers to CSAppService. After a sheet is
 * approved, AfterApprove creates a barcode stock row for each qualifying detail line, and for the
 * master item, wherever no row exists yet for that branch, item and barcode. It then hands control
 * to the base implementation. LoadReferenceInfo builds a ReferenceInfoDTO from POItemService,
 * overlays stock and price data selected through queryParams, and finally zeroes any price the
 * operator has no right to see. The remaining methods are thin queries over the repository and the
 * injected services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService
    {
        /// <summary>
        /// Each new row is saved as soon as it is added. Rows that already exist for the same
        /// branch, item and barcode are left untouched, so their quantity is neither added to nor
        /// replaced.
        /// </summary>
        protected override bool AfterApprove(t_im_comb_split_master master, List<t_im_comb_split_detail> details, string operId, string branchNo, ref string err)
        {
            foreach (var item in details)
            {
                if (string.IsNullOrEmpty(item.item_barcode))
                {
                    continue;
                }

                var currentItem = Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == item.item_no);
                // Lines whose item is not found, or whose stock_type is "B", get no barcode stock.
                // Any other stock_type, including null, goes on to the existence check.
                if (currentItem == null || currentItem.stock_type == "B" )
                {
                    continue;
                }
                var ExistedStock = Repository.t_im_barcode_stock.FirstOrDefault(x => x.branch_no == master.branch_no
                     && x.item_no == item.item_no
                     && x.item_barcode == item.item_barcode);
               if (ExistedStock!=null)
                {
                    continue; 
                }
                // Quantity and dates are copied straight from the detail line. For example, a line
                // with qty 5 for a barcode not yet stocked at master.branch_no creates a row with
                // stock_qty 5.
                ExistedStock = new t_im_barcode_stock();
                ExistedStock.branch_no = master.branch_no;
                ExistedStock.item_no = item.item_no;
                ExistedStock.item_barcode = item.item_barcode;
                ExistedStock.stock_qty = item.qty;
                ExistedStock.valid_date = item.valid_date;
                ExistedStock.produce_date = item.produce_date;
                Repository.t_im_barcode_stock.Add(ExistedStock);
                Repository.SaveChanges();
            }
            if (!string.IsNullOrEmpty(master.item_barcode))
            {
                var currentItem = Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == master.item_no);
                // Unlike the detail loop, the master item is recorded only when its stock_type is
                // exactly "P". An item with any other type other than "B" is therefore recorded
                // for detail lines but not for the master.
                if ( currentItem != null && currentItem.stock_type == "P")
                {
                    var ExistedStock = Repository.t_im_barcode_stock.FirstOrDefault(x => x.branch_no == master.branch_no
                     && x.item_no == master.item_no
                     && x.item_barcode == master.item_barcode);
                    if (ExistedStock == null)
                    {
                        ExistedStock = new t_im_barcode_stock();
                        ExistedStock.branch_no = master.branch_no;
                        ExistedStock.item_no = master.item_no;
                        ExistedStock.item_barcode = master.item_barcode;
                        ExistedStock.stock_qty = master.qty;
                        ExistedStock.valid_date = master.valid_date;
                        ExistedStock.produce_date = master.produce_date;
                        Repository.t_im_barcode_stock.Add(ExistedStock);
                        Repository.SaveChanges();

                    }
                }
            }
            // The base hook runs only after all barcode rows are written, and its return value and
            // err become this method's result.
            return base.AfterApprove(master, details, operId, branchNo, ref err);

        }

        /// <summary>
        /// Returns a DTO with no fields taken from master.
        /// </summary>
        protected override CSMasterDTO GetMasterDTO(t_im_comb_split_master master)
        {
            return new CSMasterDTO();
        }

        public List<t_im_comb_split_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Returns an empty list when no detail carries this sheet number.
            return Repository.t_im_comb_split_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }
        public ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, string loginBranchNo, string operId, Dictionary<string,object> queryParams)
        {
            var pos = new POItemService();
            var obj = pos.GetItemStockPrice(itemNo, branchNo, false);
            var PriceRights = _grantSrv.GetPriceRights(operId);
            UpdateStockInfoForReferenceInfo(obj, loginBranchNo, queryParams);
            UpdatePriceInfoForReferenceInfo(obj, loginBranchNo, queryParams);

            // Rights are applied after both overlays; doing it earlier would let
            // UpdatePriceInfoForReferenceInfo write back a hidden price. Holding the NONE right
            // leaves both prices as loaded.
            if (!PriceRights.Contains(PriceGrantType.SALE) && !PriceRights.Contains(PriceGrantType.NONE))
            {
                obj.sale_price = 0;
            }
            if (!PriceRights.Contains(PriceGrantType.PURCHASE) && !PriceRights.Contains(PriceGrantType.NONE))
            {
                obj.price = 0;
            }
            return obj;
        }

        public decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            return _branchSrv.GetBranchStock(itemNo, branchNo);
        }

        public void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing "branchNo" key falls back to an empty string.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var priceList = _priceSrv.GetItemPriceBase(new List<string>() { obj.item_no }, branchNo, "2");
            var discountPriceList = _priceSrv.GetItemPriceBase(new List<string>() { obj.item_no }, branchNo, "3");

            // Type "2" results feed sale_price and type "3" results feed price. When a lookup
            // returns nothing, the value from GetItemStockPrice is kept, and when it returns
            // several, only the first is used.
            if (priceList.Any())
            {
                obj.sale_price = priceList.First().price;
            }
            if (discountPriceList.Any())
            {
                obj.price = discountPriceList.First().price;
            }
        }
    }
}
