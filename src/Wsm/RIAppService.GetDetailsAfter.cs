/*
 * After the base step, fills computed amounts on each RI detail and copies quantities from the
 * source sheet whose number is the RI master's voucher_no. The master is found by the first
 * detail's sheet_no. Source lines are joined with item info to get a large-unit quantity. Each
 * detail then takes the first source line with the same item_no.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService
    {
        protected override void GetDetailsAfter(Dictionary<string, object> dicParams, List<RIDetailDTO> dtos)
        {
            base.GetDetailsAfter(dicParams, dtos);
            if (dtos != null && dtos.Count > 0)
            {
                //原始数量
                string sheet_no = dtos.FirstOrDefault().sheet_no;
                //首先获取原单号配送出库单号，再根据此配送出库单号获取明细，
                t_wm_sheet_master so_master = Repository.t_wm_sheet_master.Where(a => a.sheet_no == sheet_no).FirstOrDefault();
                string voucher_no = String.Empty;
                voucher_no = so_master.voucher_no;
                // Stays empty when voucher_no is blank, so the item lookup below finds nothing and
                // the orgi_* fields keep their existing values.
                List<SODetailDTO> so_Details = new List<SODetailDTO>();
                // Remaining quantity is the original minus the used amount (come_num or
                // order_qty). It is 0 when that amount is zero or negative, for example send 10
                // and come 3 gives 7, and come 0 gives 0. large_qty is the remaining real_qty
                // divided by purchase_spec.
                if (!string.IsNullOrWhiteSpace(voucher_no))
                {
                    //由于长度不同，在前台取不到对应的原始值，在此将原始值设置到RI单据中
                    so_Details = Repository.t_wm_sheet_detail.Where(e => e.sheet_no == voucher_no)
                        .Join(Repository.t_bd_item_info, p => p.item_no, i => i.item_no, (p, i) => new SODetailDTO
                        {
                            item_no = p.item_no,
                            send_qty = p.come_num == null ? p.send_qty : (p.send_qty <= (p.send_qty - p.come_num) ? 0 : (p.send_qty - p.come_num)),
                            real_qty = p.order_qty == null ? p.real_qty : (p.real_qty <= (p.real_qty - p.order_qty) ? 0 : (p.real_qty - p.order_qty)),
                            large_qty = (p.order_qty == null ? p.real_qty : (p.real_qty <= (p.real_qty - p.order_qty) ? 0 : (p.real_qty - p.order_qty))) / (i.purchase_spec)
                        })
                        .ToList();
                }
                foreach (var item in dtos)
                {
                    //计算金额类字段
                    item.sale_amt = (item.sale_price ?? 0) * ((item.real_qty ?? 0) + (item.send_qty ?? 0));
                    // sub_amt is treated as tax-inclusive, so sub 113 at tax 0.13 gives 13 tax
                    // here and 100 untaxed below.
                    item.tax_amt = (item.sub_amt ?? 0) * (item.tax ?? 0) / (1 + (item.tax ?? 0));//税额
                    item.not_tax_amt = (item.sub_amt ?? 0) / (1 + (item.tax ?? 0));	//未税金额
                    item.orgi_amt = (item.orgi_price ?? 0) * ((item.real_qty ?? 0) + (item.send_qty ?? 0));
                    item.send_amt = (item.valid_price ?? 0) * (item.send_qty ?? 0);
                    item.total_qty = (item.real_qty ?? 0) + (item.send_qty ?? 0);	//数量
                    // A missing spec counts as 1, so com_price equals valid_price.
                    item.com_price = (item.valid_price ?? 0) * (item.spec ?? 1);
                    // If several source lines share an item_no, only the first is used.
                    SODetailDTO soDetail = so_Details.FirstOrDefault(s => s.item_no == item.item_no);
                    if (soDetail != null)
                    {
                        item.orgi_large_qty = soDetail.large_qty;
                        item.orgi_real_qty = soDetail.real_qty;
                        item.orgi_send_qty = soDetail.send_qty;
                    }
                }
            }
        }

    }
}
