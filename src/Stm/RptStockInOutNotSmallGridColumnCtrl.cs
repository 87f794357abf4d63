/*
 * Adjusts the column list for the RptStockInOutNotSmall report grid according to system settings
 * and the operator's rights, changing the caller's list in place. Every column object is built
 * first. Three system settings then decide whether a balance quantity column is added, whether the
 * component item number, name and self-code columns go in visible or hidden, and whether a
 * remaining quantity column is added. Operator grants then drop the supplier name column and
 * decide which price and amount column pairs are appended. Nothing is returned, so the caller sees
 * the result only through the changed list.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class RptStockInOutNotSmallGridColumnCtrl:IGridColumnCtrl
    {
        /// <summary>
        /// cols must not be null and is changed in place. Apart from removing one sup_name entry,
        /// this method only appends, so calling it twice on the same list appends the same columns
        /// again.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The three visible component columns take orderIndex 6 to 8. The hidden twins below
            // repeat the same fields and positions, and exactly one of the two sets is always
            // added, so these fields exist in the grid either way.
            t_sys_grid_column_setting col_item_no = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "c_item_no",
                title = "成分货号",
                width = 110,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            t_sys_grid_column_setting col_item_name = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "c_item_name",
                title = "成分品名",
                width = 130,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting col_item_subno = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "c_item_subno",
                title = "成分自编码",
                width = 110,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // Hidden twins differ from the visible ones only in hidden = "1" and isPrint = "0".
            // This keeps c_item_no, c_item_name and c_item_subno in the grid but off screen and
            // out of print.
            t_sys_grid_column_setting col_item_no_hidden = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "c_item_no",
                title = "成分货号",
                width = 110,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            t_sys_grid_column_setting col_item_name_hidden = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "c_item_name",
                title = "成分品名",
                width = 130,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            t_sys_grid_column_setting col_item_subno_hidden = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "c_item_subno",
                title = "成分自编码",
                width = 110,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "1",
                checkbox = "0",
                isPrint = "0",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // rest_qty is added further down only when the stock_io_detail_rest setting is on.
            t_sys_grid_column_setting col_restqty = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "rest_qty",
                title = "剩余数量",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "qty",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };
            // The six unit price and amount columns from here on are appended only after the price
            // rights check at the end of the method, and only in price and amount pairs.
            t_sys_grid_column_setting col_in_price = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "in_price",
                title = "进价(单价)",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };
            t_sys_grid_column_setting col_in_amt = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "in_amt",
                title = "进价(单价)金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            t_sys_grid_column_setting col_sale_price = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "sale_price",
                title = "售价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = ""
            };
            // The sale and cost amount columns are created with sortable = "0", unlike their unit
            // price partners.
            t_sys_grid_column_setting col_sale_amt = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "sale_amt",
                title = "售价金额",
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
                orderIndex = 21,
                operId = ""
            };
            t_sys_grid_column_setting col_cost_price = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "cost_price",
                title = "成本价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = ""
            };
            t_sys_grid_column_setting col_cost_amt = new t_sys_grid_column_setting()
            {
                flag = "RptStockInOutNotSmall",
                field = "cost_amt",
                title = "成本金额",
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
                orderIndex = 23,
                operId = ""
            };
            // A new settings service is created on every call. The three lookups below decide
            // which optional columns are added.
            ISysSettingService __sysSetSrv = new SysSettingService();
            // Only the exact value "A" shows the component columns. Any other returned value adds
            // the hidden twins instead.
            string tradeVersions = __sysSetSrv.GetSystemValByVarId("TradeVersions");
            bool showlvOption = __sysSetSrv.ShowSysVarId("stock_io_detail_rest");
            // ShowSysVarId reports whether a system variable is switched on. Here it gates the
            // balance quantity column, which is built only in that case.
            bool blncP = __sysSetSrv.ShowSysVarId("imFlow_pre_qnty");
            t_sys_grid_column_setting col_balance_qnty;
            if (blncP)
            {
                // Balance quantity sits at orderIndex 30, after all the price columns.
                col_balance_qnty = new t_sys_grid_column_setting()
                {
                    flag = "RptStockInOutNotSmall",
                    field = "balance_qnty",
                    title = "结存数量",
                    width = 90,
                    align = "right",
                    halign = "center",
                    formatter = "qty",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "0",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 30,
                    operId = ""
                };
                cols.Add(col_balance_qnty);
            }
            // For example, a TradeVersions value of "B" still adds c_item_no, c_item_name and
            // c_item_subno, but with their hidden settings.
            if (tradeVersions == "A")
            {
                cols.Add(col_item_no);
                cols.Add(col_item_name);
                cols.Add(col_item_subno);
            }
            else
            {
                cols.Add(col_item_no_hidden);
                cols.Add(col_item_name_hidden);
                cols.Add(col_item_subno_hidden);
            }
            if (showlvOption)
            {
                cols.Add(col_restqty);
            }
            
            OperGrantService og = new OperGrantService();
            // Without supplier grant, the sup_name column that came in with the caller's list is
            // dropped. None of the columns built here carry that field.
            if (!og.SupGrantFlag(operId))
            {
                t_sys_grid_column_setting tmp_col_supname = new t_sys_grid_column_setting();
                // The loop keeps the last column whose field is sup_name. If there is none,
                // tmp_col_supname stays the fresh placeholder that was never in the list, so
                // Remove does nothing. Removing after the loop avoids changing the list while
                // foreach walks it, which would throw.
                foreach (t_sys_grid_column_setting col in cols)
                {
                    if (col.field == "sup_name")
                    {
                        tmp_col_supname = col;
                    }
                }
                // Only one entry is removed, even if several columns carry sup_name.
                cols.Remove(tmp_col_supname);
            }

            // ALL appends all six price columns and skips the individual right checks. The order
            // of Add calls differs from the branch below, but each right still contributes its own
            // price and amount pair.
            List<PriceGrantType> pgts = og.GetPriceRights(operId);
            if (pgts.Contains(PriceGrantType.ALL))
            {
                cols.Add(col_in_price);//进价(单价)
                cols.Add(col_in_amt);//进价(单价)金额
                cols.Add(col_sale_price);//售价
                cols.Add(col_cost_price);//成本价
                cols.Add(col_sale_amt);//售价金额
                cols.Add(col_cost_amt);//成本金额
            }
            else
            {
                // Without ALL, each right adds its pair on its own. An operator holding PURCHASE
                // and COST gets in_price, in_amt, cost_price and cost_amt. One holding none of the
                // three gets no price columns.
                if (pgts.Contains(PriceGrantType.PURCHASE))
                {
                    cols.Add(col_in_price);//进价(单价)
                    cols.Add(col_in_amt);//进价(单价)金额
                }

                if (pgts.Contains(PriceGrantType.SALE))
                {
                    cols.Add(col_sale_price);//售价
                    cols.Add(col_sale_amt);//售价金额
                }
                if (pgts.Contains(PriceGrantType.COST))
                {
                    cols.Add(col_cost_price);//成本价
                    cols.Add(col_cost_amt);//成本金额
                }
            }
        }

    }
}
