/*
 * Builds the amount and quantity columns for the KOQueryGrid and appends a subset to the caller's
 * list, combining two system settings with the operator's price rights. order_qty depends only on
 * the is_ko_orderqty setting. sheet_amt depends only on the combined or purchase-price right.
 * sale_amt needs both the is_ko_saleamt setting and a sale-price right. Columns are appended in
 * the order order_qty, sheet_amt, sale_amt, and the list is changed in place rather than returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 门店要货单列控制器
    /// </summary>
    public class KOQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// cols is only appended to: columns the operator may not see are simply never added, and
        /// nothing already in the list is removed or hidden.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, System.Collections.Generic.List<Entity.t_sys_grid_column_setting> cols)
        {
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting sheetAmtCol = new Entity.t_sys_grid_column_setting
            {
                flag = "KOQueryGrid",
                field = "sheet_amt",
                title = "单据金额",
                width = 93,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            Entity.t_sys_grid_column_setting orderQtyCol = new Entity.t_sys_grid_column_setting
            {
                flag = "KOQueryGrid",
                field = "order_qty",
                title = "商品数量",
                width = 93,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            Entity.t_sys_grid_column_setting saleAmtCol = new Entity.t_sys_grid_column_setting
            {
                flag = "KOQueryGrid",
                field = "sale_amt",
                title = "售价金额",
                width = 93,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "0",
                styler = "",
                orderIndex = 8,
                operId = ""
            };

            EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService service = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();
            var priceGrantList = service.GetPriceRights(operId);

            EVMETOR.ESHOP5.Domain.Admin.Contract.ISysSettingService settingService = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
            // The setting must equal "1" exactly under string Equals. Any other value, including
            // the "0" passed alongside the key, leaves the column out.
            bool isOrderQty = settingService.GetSystemValByVarId("is_ko_orderqty", "0", true).Equals("1");
            if (isOrderQty)
            {
                cols.Add(orderQtyCol);
            }
            // Read up front but used only inside the rights branches, so sale_amt needs both this
            // setting and a sale-price right. For example, is_ko_orderqty "1", is_ko_saleamt "0"
            // and only CanSeeSalePrice add just order_qty.
            bool isSaleAmt = settingService.GetSystemValByVarId("is_ko_saleamt", "0", true).Equals("1");
            if (priceGrantList.Contains(Domain.Admin.Contract.PriceGrantType.CanSeePurchasePriceAndSalePrice))
            {
                cols.Add(sheetAmtCol);
                if (isSaleAmt)
                {
                    cols.Add(saleAmtCol);
                }
            }
            else
            {
                // Here sheet_amt is gated by CanSeePurchasePrice, whereas the KOGrid cost columns
                // use CanSeeDeliveryPrice.
                if (priceGrantList.Contains(Domain.Admin.Contract.PriceGrantType.CanSeePurchasePrice))
                {
                    cols.Add(sheetAmtCol);
                }

                if (priceGrantList.Contains(Domain.Admin.Contract.PriceGrantType.CanSeeSalePrice))
                {
                    if (isSaleAmt)
                    {
                        cols.Add(saleAmtCol);
                    }
                }
            }
        }
    }
}
