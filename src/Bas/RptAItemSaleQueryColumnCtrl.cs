/*
 * Appends price and amount columns to the item sale report grid according to the operator's price
 * rights. Six column settings are built on each call with fixed layout and orderIndex values 8 to
 * 13. TotalView adds all six columns. Otherwise SalePriceVisible adds the four sale and
 * original-price columns and InCostVisible adds the two cost columns. Columns are appended to the
 * end of the caller's list in place, and nothing checks whether a field is already present, so
 * running this twice on one list duplicates columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 商品销售查询报表
    /// 分页查询类型，RptAItemSaleQueryForm
    /// 重载 IGridColumnCtrl 接口中的方法，按权限加入价格栏位
    /// </summary>
    public class RptAItemSaleQueryColumnCtrl : IGridColumnCtrl
    {
        #region IGridColumnCtrl - 商品销售查询,重载配置表格栏位方法,填入价格
        /// <summary>
        /// 重载 IGridColumnCtrl 接口中的方法,填入价格
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Every setting carries the report flag, a width of 90, right-aligned cells and an
            // empty operId. Their orderIndex values run 8 to 13, so the intended position comes
            // from orderIndex rather than from the order they are appended.
            t_sys_grid_column_setting sale_price = new t_sys_grid_column_setting
            {
                flag = "RptAItemSaleQuery",
                field = "sale_price",
                title = "销售价格",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // The amount columns use the "amount" formatter, while the unit-price columns use
            // "price".
            t_sys_grid_column_setting sale_amt = new t_sys_grid_column_setting
            {
                flag = "RptAItemSaleQuery",
                field = "sale_amt",
                title = "销售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            // The original-price columns are shown under the same right as the sale price rather
            // than a right of their own.
            t_sys_grid_column_setting source_price = new t_sys_grid_column_setting
            {
                flag = "RptAItemSaleQuery",
                field = "source_price",
                title = "原价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            t_sys_grid_column_setting source_amt = new t_sys_grid_column_setting
            {
                flag = "RptAItemSaleQuery",
                field = "source_amt",
                title = "原价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            // Purchase price and purchase amount make up the cost pair, which is gated by
            // InCostVisible below.
            t_sys_grid_column_setting in_price = new t_sys_grid_column_setting
            {
                flag = "RptAItemSaleQuery",
                field = "in_price",
                title = "进价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            t_sys_grid_column_setting in_amt = new t_sys_grid_column_setting
            {
                flag = "RptAItemSaleQuery",
                field = "in_amt",
                title = "进价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            //  仅做实体门市权设处理
            OperGrantService service = new OperGrantService();
            // Rights are read fresh per call through a new service instance; this list drives
            // every branch below.
            List<PriceGrantType> prigrantlist = service.GetPriceRights(operId);
            // orgSID = 0  总公司 不过滤字段
            if (prigrantlist.Contains(PriceGrantType.TotalView))
            {
                // TotalView adds all six columns regardless of which individual visibility rights
                // are also present.
                cols.Add(sale_price);
                cols.Add(sale_amt);
                cols.Add(source_price);
                cols.Add(source_amt);
                cols.Add(in_price);
                cols.Add(in_amt);
            }
            // orgSID != 0  门市，也需要判断权限
            else
            {
                // A single sale-price right reveals both the sale pair and the original-price pair
                // together.
                if (prigrantlist.Contains(PriceGrantType.SalePriceVisible))
                {
                    cols.Add(sale_price);
                    cols.Add(sale_amt);
                    cols.Add(source_price);
                    cols.Add(source_amt);
                }
                // The two checks are independent, so an operator may get both groups, either one,
                // or neither; with neither right, cols is left unchanged.
                if (prigrantlist.Contains(PriceGrantType.InCostVisible))
                {
                    cols.Add(in_price);
                    cols.Add(in_amt);
                }
            }
        }
        #endregion
    }
}
