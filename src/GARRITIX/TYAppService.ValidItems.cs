/*
 * Supplies the purchase-list item rules for TYAppService. A list filter drops items whose
 * sale_flag is "2" and keeps only stock-managed or bundled ones. A per-item check stops at the
 * first failed rule and reports it through msg. Two overloads copy item fields into TYItemDTO: the
 * query overload builds a projection that runs on ToList, while the single-item overload assigns
 * fields directly and also fills item_price and sale_price.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 采购清单处理
    /// </summary>
    public partial class TYAppService
    {

        /// <summary>
        /// 获取有效状态的商品集合
        /// </summary>
        /// <param name="items">商品集合</param>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Same filter as in ValidateItems: stock-managed or bundled items that are not retired.
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            // Items with sale_flag "3" still pass this filter, though CheckItemIsValid rejects
            // them. An empty input gives an empty list.
            return validItems;
        }

        /// <summary>
        /// 检查商品是否有效
        /// </summary>
        /// <param name="item"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The rules run in order and the method returns on the first failure, so msg carries
            // exactly one reason. For example, status "1", item_stock "0", combine_sta "1" and
            // sale_flag "3" pass the first two rules and fail with the stop-purchase message.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            // An item is rejected here only when neither flag equals "1", so a bundled item
            // without stock management passes.
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            // A retired item whose status is not "1" gets the first message instead, because the
            // status rule runs earlier.
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            // On success msg is left as the caller passed it.
            return true;
        }
        protected override List<TYItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // This projection never sets item_price or sale_price, so those DTO fields keep their
            // defaults, unlike the single-item overload.
            IQueryable<TYItemDTO> result = items.Select<DistinctInnerItemInfo, TYItemDTO>(item => new TYItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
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
                price = item.scheme_price,
                cost_price = item.avg_cost,
                product_area = item.product_area,
                stock_qty = item.stock_qty
            });
            return result.ToList();
        }
        protected override TYItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TYItemDTO result = new TYItemDTO();
            result.item_no = item.item_no;
            result.item_name = item.item_name;
            result.item_rem = item.item_rem;
            result.item_supcust = item.item_supcust;
            result.item_subno = item.item_subno;
            result.item_size = item.item_size;
            result.item_price = item.item_price;
            result.spec = item.purchase_spec;
            result.tax = item.purchase_tax;
            result.unit_no = item.unit_no;
            result.pro_code1 = item.pro_code1;
            result.pro_code2 = item.pro_code2;
            result.pro_code3 = item.pro_code3;
            result.pro_code4 = item.pro_code4;
            result.pro_code5 = item.pro_code5;
            result.pro_code6 = item.pro_code6;
            result.stock_type = item.stock_type;
            // Both overloads take price from scheme_price, cost_price from avg_cost, and spec and
            // tax from the purchase fields.
            result.price = item.scheme_price;
            result.cost_price = item.avg_cost;
            result.sale_price = item.sale_price;
            result.product_area = item.product_area;
            result.stock_qty = item.stock_qty;
            return result;
        }
    }
}
