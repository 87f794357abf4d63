/*
 * Checks inventory item records against three code fields and maps item records into CSItemDTO
 * objects for the combine/split service. ValidateItems and CheckItemIsValid use the item's status,
 * its stock-or-bundle flags and its sale_flag, and set a message naming the first rule that fails.
 * GetValidItems applies only the stock/bundle and sale_flag filter, with no message. The two
 * Convert2ItemDTO overloads copy the same fields, one from a query and one from a single record.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    ///  组合拆分--AppService
    /// </summary>
    public partial class CSAppService
    {
        /// <summary>
        /// Returns the number of items that pass, or 0 with msg set; the filtered list comes back
        /// through validItems. For example, three items where one has sale_flag "2" give a result
        /// of 2.
        /// </summary>
        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so it produces the "not found or invalid" message
            // instead of an exception.
            var itemList = items ?? new List<InnerItemInfo>();
            if (itemList.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (itemList.Count == 1)
            {
                // The status, stock/bundle and sale_flag checks with specific messages run only
                // when exactly one item is supplied. They stop at the first rule that fails.
                var item = itemList.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许调整！", itemNo);
                    return 0;
                }
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生仓库业务！", itemNo);
                    return 0;
                }
                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // This filter skips the status field, so in a list of several items an item whose
            // status is not "1" can still pass. A single item that reached this point always
            // passes.
            validItems = itemList
                .Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            // This can only be reached with two or more items, all of which failed the filter.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }
        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Uses the same predicate as ValidateItems but sets no message and does no status
            // check.
            var validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        /// <summary>
        /// 商品是否有效
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Applies the same three checks, in the same order, as the single-item branch of
            // ValidateItems, but takes the item number from the record itself.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许调整！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生仓库业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
        #region 实体转换
               protected List<CSItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection is built on the IQueryable and runs when ToList is called. Several
            // fields are renamed on the way: purchase_spec becomes spec, purchase_tax becomes tax,
            // and avg_cost becomes cost_price.
            var dto = items.Select(item => new CSItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price, // 成本价
                cost_price = item.avg_cost, // 平均成本
                sale_price = item.sale_price, // 销售价
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty


            }).ToList();
            return dto;
        }

        /// <summary>
        /// Uses the same field mapping as the query overload, so a change to one overload must be
        /// copied to the other.
        /// </summary>
        protected CSItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var dto = new CSItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price, // 成本价
                cost_price = item.avg_cost, // 平均成本
                sale_price = item.sale_price, // 销售价 
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty
            };
            return dto;
        }
        #endregion
    }
}
