using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// The helpers the purchase sheet's pieces call: the sheet list row, the item rows of the
    /// pickers, the items the refused-goods filters look at, and the lines taken from a source
    /// sheet of another type.
    /// </summary>
    public partial class PIAppService
    {
        /// <summary>
        /// 单据列表: each sheet with its branch (name, area), supplier and the names of the
        /// operator, the approver and the buyer.
        /// </summary>
        private IQueryable<PIOrderDTO> GetOrdersDTO(IQueryable<t_pm_sheet_master> masters)
        {
            return from m in masters
                   join b in Repository.t_bd_branch_info on m.branch_no equals b.branch_no into bs
                   from b in bs.DefaultIfEmpty()
                   join s in Repository.t_bd_supcust_info.Where(s => s.supcust_flag == "S") on m.supcust_no equals s.supcust_no into ss
                   from s in ss.DefaultIfEmpty()
                   join o in Repository.t_sys_operator on m.oper_id equals o.oper_id into os
                   from o in os.DefaultIfEmpty()
                   join c in Repository.t_sys_operator on m.confirm_man equals c.oper_id into cs
                   from c in cs.DefaultIfEmpty()
                   join r in Repository.t_sys_operator on m.order_man equals r.oper_id into rs
                   from r in rs.DefaultIfEmpty()
                   select new PIOrderDTO
                   {
                       sheet_no = m.sheet_no,
                       trans_no = m.trans_no,
                       approve_flag = m.approve_flag,
                       approved = m.approve_flag == "1",
                       branch_no = m.branch_no,
                       branch_name = b.branch_name,
                       branch_clsno = b.branch_clsno,
                       sup_no = m.supcust_no,
                       sup_name = s.sup_name,
                       sheet_amt = m.sheet_amt,
                       voucher_no = m.voucher_no,
                       order_status = m.order_status,
                       oper_id = m.oper_id,
                       oper_name = o.oper_name,
                       oper_date = m.oper_date,
                       confirm_man = m.confirm_man,
                       confirm_manName = c.oper_name,
                       work_date = m.work_date,
                       order_man = m.order_man,
                       order_manName = r.oper_name,
                       memo = m.memo
                   };
        }

        /// <summary>
        /// The rows of the item pickers as sheet items: purchase spec and tax as spec and tax,
        /// the average cost as cost price, the prices, place, class and brand kept.
        /// </summary>
        private List<PIItemDTO> Convert2ItemDTO_New(List<PIItemDTO> items)
        {
            return items.Select(Convert2ItemDTO_new).ToList();
        }

        /// <summary>An item row as the sheet's item: see Convert2ItemDTO_New; a missing item price is 0.</summary>
        private PIItemDTO Convert2ItemDTO_new(PIItemDTO item)
        {
            return new PIItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price ?? 0m,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                combine_sta = item.combine_sta,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                vip_price = item.vip_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                box_conn_qty = item.box_conn_qty,
                item_clsno = item.item_clsno,
                item_clsname = item.item_clsname,
                item_brand = item.item_brand,
                item_brandname = item.item_brandname,
                main_supcust = item.main_supcust,
                sup_name = item.sup_name,
                build_date = item.build_date
            };
        }

        /// <summary>
        /// The items the refused-goods filters look at: the valid items of the receiving
        /// warehouse as the operator sees them, with their type (combine_sta) and main supplier.
        /// </summary>
        private List<InnerItemInfo> GetValidRefuseItems(string stockNo, string curOperId)
        {
            return GetValidQueryableItems(GetAllQueryableItems(stockNo, curOperId)).ToList();
        }

        /// <summary>
        /// 引单明细 of a source sheet that is not a purchase order: its lines as new lines as the
        /// two-argument form makes them, without an ordered quantity, since nothing was ordered.
        /// </summary>
        private List<PIDetailDTO> ConvertVoucher2DetailDTO(IEnumerable<t_pm_sheet_detail> details, string branchNo, string sheetType)
        {
            List<PIDetailDTO> lines = ConvertVoucher2DetailDTO(details, branchNo);
            if (sheetType != "PO")
                lines.ForEach(l => l.order_qty = null);
            return lines;
        }
    }
}
