using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO,
        t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        /// <summary>
        /// Narrows the items visible to the stock and operator by one code. The code must equal, or
        /// occur in, the item number, sub-code, supplier, remark, barcode or name.
        /// </summary>
        private IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId,
            string itemNo, bool exactMatch = false)
        {
            IQueryable<InnerItemInfo> result;
            result = GetAllQueryableItems(stockNo, curOperId);
            // An empty or whitespace code means no filter, so every item visible for stockNo and
            // curOperId is returned.
            var queryText = (!string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo))
                ? itemNo.Trim()
                : ""; //如果传值为空，则获取所有商品的数据
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
                return result;
            else
            {
                if (exactMatch)
                {
                    // Columns are trimmed so that padded values still match exactly. Contains
                    // below already matches text inside padding.
                    result = result.Where(i => i.item_no.Trim() == queryText || i.item_subno.Trim() == queryText
                                || i.item_supcust.Trim() == queryText || i.item_rem.Trim() == queryText
                                || i.item_barcode.Trim() == queryText || i.item_name.Trim() == queryText);
                }
                else
                {
                    result = result.Where(i => i.item_no.Contains(queryText) || i.item_subno.Contains(queryText)
                                || i.item_supcust.Contains(queryText) || i.item_rem.Contains(queryText)
                                || i.item_barcode.Contains(queryText) || i.item_name.Contains(queryText));
                }
                return result;
            }
        }

        /// <summary>
        /// Returns how many items may have their price changed and fills validItems. A 0 with msg
        /// set means the item is rejected. A single matching row is rejected outright. With several
        /// rows, only those with branch_price "0" are dropped.
        /// </summary>
        private int ValidateItems(List<DistinctInnerItemInfo> items, string itemNo, out List<DistinctInnerItemInfo> validItems, string areaNo, string branchNo, bool isAreaLogin, ref string msg)
        {
            validItems = new List<DistinctInnerItemInfo>();
            items = items ?? new List<DistinctInnerItemInfo>();
            if (items.Count == 0)
            {
                msg = $"商品【{itemNo}】不存在或无效！";
                return 0;
            }
            else if (items.Count == 1)
            {
                validItems = items;
                var item = validItems.First();
                // Any branch other than "0000" may only change items whose branch_price is not
                // "0".
                if (branchNo != "0000") //分店机构业务:判断该商品是否是允许分店变价的：1.分店变价为false不允许分店变价
                {
                    if (item.branch_price == "0")
                    {
                        msg = $"商品【{itemNo}】不允许分店变价！";
                        return 0;
                    }
                }
                else if (isAreaLogin && item.branch_price == "0") //总公司业务中，选择默认的总仓库(0000)，商品为不可以分店变价
                {
                    //总公请选择正确的(总公司)所属地区
                    var rootAreaId = new CommonAppService().QueryBranchAreasByBranchId("0000").id;
                    // When head office is logged in for a region, an item that forbids branch
                    // price changes passes only if that region is the "0000" branch's own area.
                    if (areaNo != rootAreaId)//如果所选择的地区并不是总公司的地区，则不是正确的分店变价
                    {
                        msg = $"商品【{itemNo}】不允许分店变价！";
                        return 0;
                    }
                }
            }
            else
            {
                // validItems is the same list as items, so the RemoveAll calls below also remove
                // rows from the caller's list.
                validItems = items;
                if (branchNo != "0000")//分店机构业务:判断该商品是否是允许分店变价的：1.分店变价为false不允许分店变价
                {
                    var invalidItems = validItems.FindAll(c => c.branch_price == "0");
                    validItems.RemoveAll(w => w.branch_price == "0");
                }
                else if (isAreaLogin) //总公司业务中，选择默认的总仓库(0000)，商品为不可以分店变价
                {
                    //总公请选择正确的(总公司)所属地区
                    var rootAreaId = new CommonAppService().QueryBranchAreasByBranchId("0000").id;
                    if (areaNo != rootAreaId)//如果所选择的地区并不是总公司的地区，则不是正确的分店变价
                    {
                        var invalidItems = validItems.FindAll(c => c.branch_price == "0");
                        validItems.RemoveAll(w => w.branch_price == "0");
                    }

                }
            }
            // In the multi-row path msg is never set, so a 0 returned from there leaves msg
            // unchanged.
            return validItems.Count;
        }

        /// <summary>
        /// Copies each row into a DistinctInnerItemInfo and drops duplicates as
        /// InnerItemInfoComparer judges them. A null sale_price becomes 0 before the comparison.
        /// </summary>
        private List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            var options = items.Select(i => new DistinctInnerItemInfo()
            {
                item_no = i.item_no,
                valid_days = i.valid_days,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_price = i.item_price,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                unit_no = i.unit_no,
                pro_code1 = i.pro_code1,
                pro_code2 = i.pro_code2,
                pro_code3 = i.pro_code3,
                pro_code4 = i.pro_code4,
                pro_code5 = i.pro_code5,
                pro_code6 = i.pro_code6,
                main_supcust = i.main_supcust,
                purchase_spec = i.purchase_spec,
                shipment_spec = i.shipment_spec,
                purchase_tax = i.purchase_tax,
                sale_tax = i.sale_tax,
                combine_sta = i.combine_sta,
                item_stock = i.item_stock,
                status = i.status,
                stock_type = i.stock_type,
                branch_no = i.branch_no,
                sale_flag = i.sale_flag,
                price = i.price,
                base_price = i.base_price,
                sale_price = i.sale_price ?? 0,
                vip_price = i.vip_price,
                scheme_price = i.scheme_price,
                vip_price2 = i.vip_price2,
                vip_price3 = i.vip_price3,
                vip_price4 = i.vip_price4,
                vip_price5 = i.vip_price5,
                base_price1 = i.base_price1,
                base_price2 = i.base_price2,
                base_price3 = i.base_price3,
                base_price4 = i.base_price4,
                base_price5 = i.base_price5,
                base_price6 = i.base_price6,
                base_price7 = i.base_price7,
                base_price8 = i.base_price8,
                product_area = i.product_area,
                branch_price = i.branch_price,
                stock_qty = i.stock_qty,
                avg_cost = i.avg_cost
            });

            return options.Distinct(new InnerItemInfoComparer()).ToList();
        }
    }
}
