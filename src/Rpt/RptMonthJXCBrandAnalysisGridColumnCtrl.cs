/*
 * Extends the column list of a monthly stock-movement analysis grid according to the operator's
 * price rights. The base class processes the incoming list first. The method then builds twelve
 * money column settings with one shared shape: right-aligned, centered header, "amount" formatter,
 * sortable, visible and printable. It appends a subset of them chosen from the rights returned by
 * OperGrantService.GetPriceRights. The caller's list is changed in place: columns are appended,
 * and in one branch an existing kb_sale_amt column is removed.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptMonthJXCBrandAnalysisGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Returns nothing and works only through cols. The rights of operId decide which of t1–t12
        /// are appended at the end of the list, after whatever the base call left there.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base processing runs first. So the kb_sale_amt removal below sees the list as
            // the base method left it, and every added column lands after the base entries.
            base.DealColumnsWithOperRights(operId, cols);
 
            var operGrantService = new OperGrantService();
            // t1 through t12 differ only in field, title, width (80, 100 or 120) and orderIndex.
            // orderIndex is a value separate from list position: in the wholesale branch, t3 with
            // orderIndex 7 is appended after t1 with orderIndex 12.
            var t1 = new t_sys_grid_column_setting
            {
                field = "so_amt",
                title = "批发金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            var t2 = new t_sys_grid_column_setting
            {
                field = "avg_cost_amt",
                title = "销售成本",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            var t3 = new t_sys_grid_column_setting
            {
                field = "init_amt",
                title = "期初成本金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            var t4 = new t_sys_grid_column_setting
            {
                field = "pi_amt",
                title = "采购金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            var t5 = new t_sys_grid_column_setting
            {
                field = "pos_amt",
                title = "pos金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            var t6 = new t_sys_grid_column_setting
            {
                field = "cost_change_amt",
                title = "成本调整金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 25,
                operId = ""
            };
            var t7 = new t_sys_grid_column_setting
            {
                field = "oo_amt",
                title = "其它金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };
            var t8 = new t_sys_grid_column_setting
            {
                field = "mo_cost_amt",
                title = "调出成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 36,
                operId = ""
            };
            var t9 = new t_sys_grid_column_setting
            {
                field = "mi_cost_amt",
                title = "调入成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 37,
                operId = ""
            };
            var t10 = new t_sys_grid_column_setting
            {
                field = "oo_cost_amt",
                title = "其他成本金额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 38,
                operId = ""
            };
            // t11 is the only setting that also sets editable, here to an empty string.
            var t11 = new t_sys_grid_column_setting
            {
                field = "avg_profit_amt",
                title = "销售毛利",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 35,
                editable = "",
                operId = ""
            };
            var t12 = new t_sys_grid_column_setting
            {
                field = "avg_cost_amt_notax",
                title = "不含税销售成本",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };

            // Every test below checks membership in this one rights collection. If it holds none
            // of the five grant types checked, no column is added, but the kb_sale_amt removal
            // still runs.
            var priceRights = operGrantService.GetPriceRights(operId);

            // Wholesale rights bypass every other check. All twelve columns are appended once
            // each, and an existing kb_sale_amt column is left in the list.
            if (priceRights.Contains(PriceGrantType.BsalePrivileges))    //批发
            {
                cols.Add(t1);
                cols.Add(t3);
                cols.Add(t4);
                cols.Add(t2);
                cols.Add(t8);
                cols.Add(t9);
                cols.Add(t10);
                cols.Add(t5);
                cols.Add(t7);
                cols.Add(t6);
                cols.Add(t11);
                cols.Add(t12);
            }
            else
            {
                // Without wholesale rights, the remaining grants are tested independently and
                // their columns add up. For example, POS plus purchase rights append pos_amt and
                // then pi_amt.
                if (priceRights.Contains(PriceGrantType.PosPrivileges))
                {
                    cols.Add(t5);
                }

                // This grant brings nine columns at once: every one except so_amt, pos_amt and
                // pi_amt.
                if (priceRights.Contains(PriceGrantType.KBetPrivileges))
                {
                    cols.Add(t7);
                    cols.Add(t6);
                    cols.Add(t2);
                    cols.Add(t8);
                    cols.Add(t9);
                    cols.Add(t10);
                    cols.Add(t3);
                    cols.Add(t11);
                    cols.Add(t12);
                }
                else
                {
                    // Without this grant, an existing kb_sale_amt column is taken out. Find
                    // returns only the first match, so just that entry is removed; if no such
                    // column exists, the list is unchanged.
                    var t14 = cols.Find(c => c.field == "kb_sale_amt");
                    if (t14 != null)
                        cols.Remove(t14);
                }

                // In the non-wholesale path, so_amt can only be appended through this grant.
                if (priceRights.Contains(PriceGrantType.SaleCostPrivileges))
                {
                    cols.Add(t1);
                }

                // Likewise, pi_amt needs the purchase grant in this path.
                if (priceRights.Contains(PriceGrantType.PurchasePrivileges))
                {
                    cols.Add(t4);
                }
            }
        }
    }
}
