/*
 * Removes price-related columns from a grid column list according to the operator's price rights,
 * which are fetched from OperGrantService. An operator holding TotalView keeps every column.
 * Otherwise each price column is dropped when its matching visibility right is missing. The list
 * is edited in place, so the caller's own list ends up reduced.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 商品基础资讯&商品基础资讯查询&进销存&通用-进销存
    /// 重载 IGridColumnCtrl 接口中的方法，实现管理商品资讯的价格栏位
    /// </summary>
    public class ItemListGridColumnCtrl : IGridColumnCtrl
    {
        #region IGridColumnCtrl - 商品基础资讯,重载配置表格栏位方法,按权限移除价格栏位
        /// <summary>
        /// 重载 IGridColumnCtrl 接口中的方法,按权限移除价格栏位
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //  仅做实体门市权设处理
            OperGrantService service = new OperGrantService();
            // A new service is created and the rights are fetched on every call, so changed rights
            // take effect the next time the grid columns are dealt with.
            List<PriceGrantType> prigrantlist = service.GetPriceRights(operId);
            // orgSID = 0  总公司
            if (prigrantlist.Contains(PriceGrantType.TotalView)) return;
            // orgSID != 0  门市，也需要判断权限
            if (!prigrantlist.Contains(PriceGrantType.InCostVisible))
            {
                // The Exists check guards First(), which throws when nothing matches. Only the
                // first column with this field is removed, so any duplicates stay in the list.
                if (cols.Exists(c => (c.field == "price")))
                    cols.Remove(cols.Where(item => item.field.Equals("price")).First());//进价
            }
            if (!prigrantlist.Contains(PriceGrantType.BasePriceVisible))
            {
                if (cols.Exists(c => (c.field == "base_price")))
                    cols.Remove(cols.Where(item => item.field.Equals("base_price")).First());//基价
            }
            if (!prigrantlist.Contains(PriceGrantType.SchemePriceVisible))
            {
                if (cols.Exists(c => (c.field == "scheme_price")))
                    cols.Remove(cols.Where(item => item.field.Equals("scheme_price")).First());//方案价
            }
            if (!prigrantlist.Contains(PriceGrantType.SalePriceVisible))
            {
                if (cols.Exists(c => (c.field == "sale_price")))
                    cols.Remove(cols.Where(item => item.field.Equals("sale_price")).First());//销售价
            }
            if (!prigrantlist.Contains(PriceGrantType.VipPriceVisible))
            {
                if (cols.Exists(c => (c.field == "vip_price")))
                    cols.Remove(cols.Where(item => item.field.Equals("vip_price")).First());// 会员价
            }
            // The gross-margin column follows the same rule as the purchase price column: it is
            // removed whenever InCostVisible is absent.
            if (!prigrantlist.Contains(PriceGrantType.InCostVisible) && !prigrantlist.Contains(PriceGrantType.InCostVisible))
            {
                // Field matching here is an exact, case-sensitive string comparison, as it is for
                // the other columns.
                if (cols.Exists(c => (c.field == "avg_rate")))
                    cols.Remove(cols.Where(item => item.field.Equals("avg_rate")).First());//毛利
            }
        }
        #endregion
    }
}
