/*
 * Builds a return-guide order line from a source item and supplies per-barcode stock for reference
 * info. GetItemsEx can fill custom attributes on the source item, then copies it through
 * Convert2ItemDTO_new, applies the fresh-item quantity and amount, and refreshes the result.
 * UpdateUncollectedForReferenceInfo resets isOtherStore, then, when a system setting is on, loads
 * barcode stock for the item at the given branch.
 */
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ReturnGuideAppService
    {
        //获取货品
        private void GetItemsEx(ref ROItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, ROItemDTO item)
        {
            // Attributes are filled on the source item before copying, so the copy picks them up.
            if (isProCodeOpen)
            {
                // 完善自定义属性
                try
                {
                    CompleteProCodeName_new(item);
                }
                catch (Exception ex)
                {
                    // The error does not stop the item from being built. Its text is appended
                    // after a semicolon, so earlier messages stay in msg.
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }
            // 转换成订单中的商品
            itemDTO = Convert2ItemDTO_new(item);
            // The real quantity is overwritten only when the item is both fresh and weighed. It is
            // set before FreshItem so that call sees it.
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            // 刷新商品
            RefreshItemDTO(itemDTO);
        }
        /// <summary>
        /// 转换为订单商品明细
        /// </summary>
        /// <returns></returns>
        private ROItemDTO Convert2ItemDTO_new(ROItemDTO item)
        {
            // Some fields are renamed while copying: purchase_spec becomes spec, purchase_tax
            // becomes tax and avg_cost becomes cost_price. A null item_price becomes 0.
            ROItemDTO itemDTO = new ROItemDTO()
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
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                package_ratio = item.package_ratio,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                main_supcust = item.main_supcust,
                sup_name = item.sup_name,
                box_conn_qty = item.box_conn_qty
            };

            return itemDTO;
        }
        public override void UpdateUncollectedForReferenceInfo(ReferenceInfoDTO obj, string BranchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            //退货指引获取门店库存增加sql
            obj.isOtherStore = false;
            // The setting defaults to "0", so the lookup stays off unless it is configured as "1".
            var isOpen = sysSetSrv.GetSystemValByVarId("pur_return_ref", "0", true) == "1";
            if (isOpen)
            {
                // Only the count of items with stock_type "P" is used, as an existence check.
                var items = this.Repository.t_bd_item_info.Where(a => a.item_no == obj.item_no && a.stock_type == "P").Select(a => new { stock_type = a.stock_type }).ToList();
                if (items.Count > 0)
                {
                    // The query returns one row per approved PI sheet detail line with a non-empty
                    // barcode for this branch and item. stock_qty is the summed barcode stock for
                    // that item and barcode.
                    var sql = @"SELECT b.item_barcode,b.item_no,c.supcust_no as main_supcust,dbo.fn_get_sup_name(c.supcust_no,'S') AS item_rem,stock_qty=(SELECT SUM(stock_qty) FROM t_im_barcode_stock WHERE item_no=b.item_no AND item_barcode=b.item_barcode) FROM  t_pm_sheet_master  c INNER JOIN  t_pm_sheet_detail b ON c.sheet_no=b.sheet_no where c.trans_no = 'PI' AND c.approve_flag ='1' AND b.item_barcode!=''AND c.branch_no=@branch_no AND b.item_no=@item_no ";
                    // A null branch or item number is sent as an empty string.
                    var barcodes = this.Repository.Database.SqlQuery<ReferenceInfoDTO>(sql.ToString(),
                        new SqlParameter("@branch_no", BranchNo ?? string.Empty),
                        new SqlParameter("@item_no", obj.item_no ?? string.Empty)).ToList();
                    // BranchStock is reused here: branch_no holds the barcode, and branch_name
                    // holds the supplier number and name joined by a comma.
                    var barcodelist = barcodes.Select(p => new BranchStock { branch_no = p.item_barcode, stock_qty = p.stock_qty, branch_name = p.main_supcust + "," + p.item_rem }).ToList();
                    if (barcodelist.Count > 0)
                    {
                        // isOtherStore stays false, as set above, unless at least one row came
                        // back.
                        obj.isOtherStore = true;
                        obj.StoreStock = barcodelist;
                    }
                }
            }
        }
    }
}
