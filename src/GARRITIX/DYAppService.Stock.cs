/*
 * Builds stock rows for a set of item numbers. Three grouped queries sum stock at the order
 * branch, at the stock branch, and per barcode at the order branch, and a loop over the item
 * master merges them in memory. Requested numbers missing from t_bd_item_info get no row.
 */
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        /// <summary>
        /// 库存提示 of the items a sheet imports: per item its stock at the branch (stock_qty, 门店库存) and at the
        /// stock branch (other_stock_qty, 仓库库存), with the item's stock type; an item kept by barcode (stock type
        /// P) gives one row per barcode held at the branch (t_im_barcode_stock).
        /// </summary>
        public List<KTStockModel> QueryStock(string branchNo, string stockNo, List<string> itemNos)
        {
            // A null becomes empty so Trim cannot throw; trimming matters because the queries
            // compare branch numbers exactly.
            branchNo = (branchNo ?? string.Empty).Trim();
            stockNo = (stockNo ?? string.Empty).Trim();
            var items = Repository.t_bd_item_info.Where(i => itemNos.Contains(i.item_no))
                .Select(i => new { i.item_no, i.stock_type }).ToList();
            var mine = Repository.t_im_branch_stock.Where(s => s.branch_no == branchNo && itemNos.Contains(s.item_no))
                .GroupBy(s => s.item_no).Select(g => new { item_no = g.Key, qty = g.Sum(s => s.stock_qty) }).ToList();
            var other = Repository.t_im_branch_stock.Where(s => s.branch_no == stockNo && itemNos.Contains(s.item_no))
                .GroupBy(s => s.item_no).Select(g => new { item_no = g.Key, qty = g.Sum(s => s.stock_qty) }).ToList();
            var byBarcode = Repository.t_im_barcode_stock.Where(s => s.branch_no == branchNo && itemNos.Contains(s.item_no))
                .GroupBy(s => new { s.item_no, s.item_barcode }).Select(g => new { g.Key.item_no, g.Key.item_barcode, qty = g.Sum(s => s.stock_qty) }).ToList();
            var result = new List<KTStockModel>();
            foreach (var item in items)
            {
                // Stock at stockNo is shared by the item's summary row and every barcode row; with
                // no stock rows there it is 0.
                decimal? otherQty = other.Where(s => s.item_no == item.item_no).Select(s => s.qty).FirstOrDefault() ?? 0;
                if (item.stock_type == "P")
                {
                    result.AddRange(byBarcode.Where(s => s.item_no == item.item_no).Select(s => new KTStockModel
                    {
                        item_no = item.item_no, item_barcode = s.item_barcode, stock_type = item.stock_type, stock_qty = s.qty ?? 0, other_stock_qty = otherQty
                    }));
                }
                // The summary row is added for every item, stock type P included, so a P item with
                // barcodes b1 (3) and b2 (2) and a branch total of 5 yields (b1, 3), (b2, 2) and
                // ("", 5).
                result.Add(new KTStockModel
                {
                    item_no = item.item_no,
                    item_barcode = string.Empty,
                    stock_type = item.stock_type,
                    stock_qty = mine.Where(s => s.item_no == item.item_no).Select(s => s.qty).FirstOrDefault() ?? 0,
                    other_stock_qty = otherQty
                });
            }
            return result;
        }
    }
}
