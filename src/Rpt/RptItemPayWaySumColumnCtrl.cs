/*
 * Adjusts a report grid's column list to one operator's rights, changing the caller's list in
 * place. DealColumnsWithOperRights removes the sup_name column when OperGrantService reports no
 * supplier grant. It then appends the price, vip_price, sale_price and avg_price columns according
 * to the price rights returned for that operator.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using System;
    using System.Collections.Generic;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;

    /// <summary>
    /// 网格列逻辑判断类
    /// </summary>
    public class RptItemPayWaySumColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// 系统参数设置服务
        /// </summary>
        private ISysSettingService _sysSetSrv;

        public RptItemPayWaySumColumnCtrl()
        {
            this._sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// 根据权限设置动态显示的列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The four column definitions differ only in field, title and orderIndex (6, 7, 8 and
            // 10). They are new objects on every call, so two callers' lists never share an
            // instance.
            t_sys_grid_column_setting gcs_price = new t_sys_grid_column_setting
            {
                flag = "RptItemPayWaySum",
                field = "price",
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
                orderIndex = 6,
                operId = ""
            };
            t_sys_grid_column_setting gcs_vip_price = new t_sys_grid_column_setting
            {
                flag = "RptItemPayWaySum",
                field = "vip_price",
                title = "会员价",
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
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting gcs_sale_price = new t_sys_grid_column_setting
            {
                flag = "RptItemPayWaySum",
                field = "sale_price",
                title = "售价",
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
            t_sys_grid_column_setting gcs_avg_price = new t_sys_grid_column_setting
            {
                flag = "RptItemPayWaySum",
                field = "avg_price",
                title = "均价",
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

            OperGrantService ser = new OperGrantService();
            // 供应商
            if (!ser.SupGrantFlag(operId))
            {
                t_sys_grid_column_setting gcs_sup = new t_sys_grid_column_setting();
                // The loop keeps the last column whose field is sup_name, and only that one entry
                // is removed. If none is found, gcs_sup remains a new object that is not in the
                // list, so Remove returns false and cols is unchanged.
                foreach (t_sys_grid_column_setting item in cols)
                {
                    if (item.field == "sup_name")
                        gcs_sup = item;
                }
                cols.Remove(gcs_sup);
            }

            // 价格栏位动态显示处理
            List<PriceGrantType> prices = ser.GetPriceRights(operId);
            // A NONE entry adds all four price columns and skips the checks for individual rights,
            // even if other rights are listed too.
            if (prices.Contains(PriceGrantType.NONE))
            {
                cols.Add(gcs_price);
                cols.Add(gcs_vip_price);
                cols.Add(gcs_sale_price);
                cols.Add(gcs_avg_price);
            }
            else
            {
                // SALEPRICE adds avg_price together with sale_price. Each right adds its own
                // columns once, in the order sale_price, avg_price, price, vip_price.
                if (prices.Contains(PriceGrantType.SALEPRICE))
                {
                    cols.Add(gcs_sale_price);
                    cols.Add(gcs_avg_price);
                }
                if (prices.Contains(PriceGrantType.PRICE))
                {
                    cols.Add(gcs_price);
                }
                if (prices.Contains(PriceGrantType.VIPPRICE))
                {
                    cols.Add(gcs_vip_price);
                }
            }
        }
    }
}
