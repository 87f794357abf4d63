using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DivisionOfGoodsGuideAppService
    {
        /// <summary>The branches, for the store titles of the dynamic print and grid columns.</summary>
        public List<t_bd_branch_info> GetBranchList()
        {
            return Repository.t_bd_branch_info.OrderBy(b => b.branch_no).ToList();
        }

        /// <summary>One row per item for a query of item rows (the first row of each item).</summary>
        private IQueryable<DistinctInnerItemInfo> DistinctQueryableItems(IQueryable<InnerItemInfo> items)
        {
            return items.ToList().Select(i => (DistinctInnerItemInfo)i).Distinct(new InnerItemInfoComparer()).AsQueryable();
        }

        /// <summary>
        /// 分货明细 of a division (barcode_no) and item: per receiving store its allotted quantity (bt_qty), its stock
        /// (dy_stock_qty) and what its approved requisitions to the centre still ask (dy_qty), with the stock of the
        /// centre's warehouse (stock_qty: the centre is characters 3 to 6 of the division number, its warehouse that
        /// plus "01") and the division's status.
        /// </summary>
        private List<DivisionOfGoodsDetailDTO> GetDetailsDTO(string barcodeNo, string itemNo)
        {
            var master = Repository.t_im_divisionofgoods_master.FirstOrDefault(m => m.barcode_no == barcodeNo && m.item_no == itemNo);
            string centre = barcodeNo != null && barcodeNo.Length >= 6 ? barcodeNo.Substring(2, 4) : string.Empty;
            string stockNo = centre + "01";
            decimal centreStock = Repository.t_im_branch_stock.Where(s => s.branch_no == stockNo && s.item_no == itemNo).Sum(s => s.stock_qty) ?? 0;
            string itemName = Repository.t_bd_item_info.Where(i => i.item_no == itemNo).Select(i => i.item_name).FirstOrDefault();
            var rows = (from d in Repository.t_im_divisionofgoods_detail
                        where d.barcode_no == barcodeNo && d.item_no == itemNo
                        join b in Repository.t_bd_branch_info on d.branch_no equals b.branch_no into bj
                        from b in bj.DefaultIfEmpty()
                        orderby d.branch_no
                        select new { d.flow_id, d.branch_no, branch_name = b.branch_name, d.bt_qty }).ToList();
            List<string> stores = rows.Select(r => r.branch_no).ToList();
            var stock = Repository.t_im_branch_stock.Where(s => s.item_no == itemNo && stores.Contains(s.branch_no.Substring(0, 4)))
                .Select(s => new { branch = s.branch_no.Substring(0, 4), s.stock_qty }).ToList();
            var asked = (from p in Repository.t_pm_sheet_detail
                         join m in Repository.t_pm_sheet_master on p.sheet_no equals m.sheet_no
                         where m.trans_no == "DY" && m.approve_flag == "1" && m.d_branch_no == centre && p.item_no == itemNo
                               && stores.Contains(m.branch_no) && (m.order_status == null || m.order_status == "0" || m.order_status == "1")
                         select new { m.branch_no, qty = p.real_qty - (p.order_qty ?? 0) }).ToList();
            return rows.Select(r => new DivisionOfGoodsDetailDTO
            {
                flow_id = r.flow_id,
                barcode_no = barcodeNo,
                item_no = itemNo,
                item_name = itemName,
                stock_qty = centreStock,
                status = master == null ? null : master.status,
                branch_no = r.branch_no,
                branch_name = r.branch_name,
                dy_stock_qty = stock.Where(s => s.branch == r.branch_no).Sum(s => s.stock_qty ?? 0),
                bt_qty = r.bt_qty,
                dy_qty = asked.Where(a => a.branch_no == r.branch_no).Sum(a => a.qty ?? 0)
            }).ToList();
        }
    }
}
