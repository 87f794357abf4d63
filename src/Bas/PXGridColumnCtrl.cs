/*
 * Builds the extra columns of the purchase and sales document detail grid for one operator and
 * appends them to the caller's list in place. It first reads system settings and the operator's
 * price rights. The settings give the number of member price tiers, the number of wholesale price
 * tiers, whether difference columns are shown, and the trade version. Each price family (purchase,
 * retail sale, member, wholesale, distribution and minimum sale) adds an old-value column and an
 * editable current-value column only under its own grant or the all grant. Settings further gate
 * the tier and difference columns, the trade version gates the counter price pair, and two hidden
 * rate columns are appended on every call.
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
    /// 采销单据明细表的字段列
    /// </summary>
    public class PXGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员权限处理字段列
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // This one service instance reads all the settings. Each call passes a setting id, a
            // literal value ("5", "8" or "0") and true for the isCache parameter, which is named
            // at the TradeVersions lookup.
            SysSettingService sysSvs = new SysSettingService();
            // vp bounds the member price tiers: each tier from 2 to 5 adds a column pair when vp
            // is at least its number. Convert.ToInt32 throws FormatException when the stored text
            // is not an integer, so a malformed setting ends the method before any column is
            // added.
            int vp = Convert.ToInt32(sysSvs.GetSystemValByVarId("vip_price_num", "5", true));
            // wsp bounds the wholesale tiers 1 to 8 in the same way: with 8, every tier from
            // base_price1 to base_price8 is added, and with 0 only the unnumbered base_price pair
            // is added.
            int wsp = Convert.ToInt32(sysSvs.GetSystemValByVarId("ws_price_num", "8", true));

            var grantSvs = new OperGrantService();
            // Every family condition below tests the all grant alongside its own grant, so the all
            // grant unlocks every price family without any early return.
            var priceRights = grantSvs.GetPriceRights(operId);
            // Only the exact text "1" turns on the stock quantity and difference columns; any
            // other value, such as "0" or "true", leaves them off.
            bool showDifference = sysSvs.GetSystemValByVarId("show_difference", "0", true) == "1";

            // The stock quantity column does not depend on price rights, so an operator with no
            // price grant still gets it when differences are shown. It is the first column this
            // method adds.
            if (showDifference)
            {
                // Every column added before the two rate columns at the end shares orderIndex 2,
                // so the order of these Add calls is the only thing that tells them apart in the
                // list.
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "stock_qty",
                    title = "库存数量",
                    width = 120,
                    align = "left",
                    halign = "center",
                    formatter = "qty",
                    editor = "",
                    sortable = "0",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });
            }

            // Purchase-side columns are added in this order: gross margin rate, old purchase
            // price, then the editable current purchase price.
            if (priceRights.Contains(PriceGrantType.all) ||
                priceRights.Contains(PriceGrantType.purchase))
            {
                // The gross margin rate is added only with purchase rights. It uses the rate
                // formatter and is not sortable (sortable "0"), whereas the price pairs set
                // sortable to "1".
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "avg_rate",
                    title = "毛利率",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "rate",
                    editor = "",
                    sortable = "0",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                // Old-value columns set no editable flag and an empty editor, so they keep
                // whatever value the entity's editable property starts with. Only the
                // current-value columns set editable to "1".
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "old_price",
                    title = "原进价",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                // The current purchase price is the editable partner of old_price. It uses
                // editorAmount, the same editor as every other editable price column in this
                // method.
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "price",
                    title = "现进价",
                    editable = "1",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "editorAmount",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                // Purchase difference columns need both the purchase (or all) grant and
                // show_difference set to "1". With the grant but without the setting, only the
                // three columns above are added.
                if (showDifference)
                {
                    // The value difference and amount difference columns use the amount formatter
                    // instead of price and are not sortable.
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "price_difference",
                        title = "进价差值",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "amount",
                        editor = "",
                        sortable = "0",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    // The amount difference follows the value difference, so when both are shown
                    // they sit after the current purchase price in the list.
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "price_amount_diff",
                        title = "进价差额",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "amount",
                        editor = "",
                        sortable = "0",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }
            }

            // The price grant unlocks the retail sale price columns here. A second check of the
            // same grant further down adds the minimum sale price columns, after the member,
            // wholesale and distribution blocks.
            if (priceRights.Contains(PriceGrantType.all) ||
              priceRights.Contains(PriceGrantType.price))
            {
                // The old retail price comes first, followed by its editable current counterpart,
                // the same old-then-current order used by every price pair.
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "old_sale_price",
                    title = "原售价",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                // The current retail sale price is editable with editorAmount; the old price above
                // is display only.
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "sale_price",
                    title = "现售价",
                    editable = "1",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "editorAmount",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                // Sale difference columns follow the same rule as the purchase ones: the price or
                // all grant, plus show_difference set to "1".
                if (showDifference)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "sale_price_difference",
                        title = "售价差值",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "amount",
                        editor = "",
                        sortable = "0",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "sale_price_amount_diff",
                        title = "售价差额",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "amount",
                        editor = "",
                        sortable = "0",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }

            }

            // In the member price block, the first pair (vip_price) is added whenever the grant
            // holds, and tiers 2 to 5 are added on top according to vp. For example, vp = 3 gives
            // vip_price, vip_price2 and vip_price3, six columns in all; vp of 1, 0 or a negative
            // number gives only the first pair.
            if (priceRights.Contains(PriceGrantType.all) ||
               priceRights.Contains(PriceGrantType.viprice))
            {
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "old_vip_price",
                    title = "原会员价",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "vip_price",
                    title = "现会员价",
                    editable = "1",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "editorAmount",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });


                // The tier conditions are separate ifs, not else-ifs, so a larger vp also adds
                // every lower tier. vp = 5 adds tiers 2 through 5, and values above 5 add nothing
                // more.
                if (vp >= 2)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_vip_price2",
                        title = "原会员价2",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "vip_price2",
                        title = "现会员价2",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }


                // Reached for vp of 3 or more. The old column again comes before its editable
                // current column.
                if (vp >= 3)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_vip_price3",
                        title = "原会员价3",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "vip_price3",
                        title = "现会员价3",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }


                // Reached for vp of 4 or more; with vp = 4 the block ends after this pair, at
                // eight member columns.
                if (vp >= 4)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_vip_price4",
                        title = "原会员价4",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "vip_price4",
                        title = "现会员价4",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }


                // Tier 5 is the highest member tier. With vp = 5 or any larger value the block
                // adds ten columns.
                if (vp >= 5)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_vip_price5",
                        title = "原会员价5",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "vip_price5",
                        title = "现会员价5",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }
            }

            // In the wholesale block, the base_price pair is added with the grant alone, then the
            // numbered tiers 1 to 8 according to wsp. With wsp = 8 this block adds 18 columns (the
            // base pair plus eight numbered pairs); with wsp = 2 it adds 6.
            if (priceRights.Contains(PriceGrantType.all) ||
              priceRights.Contains(PriceGrantType.wholesalePrice))
            {
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "old_base_price",
                    title = "原批发价",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "base_price",
                    title = "现批发价",
                    editable = "1",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "editorAmount",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                // Unlike the member tiers, wholesale numbering starts at 1, so base_price and
                // base_price1 are separate columns and wsp = 1 already adds a second pair.
                if (wsp >= 1)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_base_price1",
                        title = "原批发价1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "base_price1",
                        title = "现批发价1",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }


                // Reached for wsp of 2 or more. Each tier is checked on its own, so all lower
                // tiers have already been added by this point.
                if (wsp >= 2)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_base_price2",
                        title = "原批发价2",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "base_price2",
                        title = "现批发价2",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }


                // Reached for wsp of 3 or more; the pair again is the display-only old price
                // followed by the editable current price.
                if (wsp >= 3)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_base_price3",
                        title = "原批发价3",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "base_price3",
                        title = "现批发价3",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }


                // Reached for wsp of 4 or more.
                if (wsp >= 4)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_base_price4",
                        title = "原批发价4",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "base_price4",
                        title = "现批发价4",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }


                // Reached for wsp of 5 or more.
                if (wsp >= 5)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_base_price5",
                        title = "原批发价5",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "base_price5",
                        title = "现批发价5",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }


                // Reached for wsp of 6 or more.
                if (wsp >= 6)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_base_price6",
                        title = "原批发价6",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "base_price6",
                        title = "现批发价6",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }


                // Reached for wsp of 7 or more.
                if (wsp >= 7)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_base_price7",
                        title = "原批发价7",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "base_price7",
                        title = "现批发价7",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }


                // Tier 8 is the last one checked, so a wsp above 8 adds no further wholesale
                // columns.
                if (wsp >= 8)
                {
                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "old_base_price8",
                        title = "原批发价8",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });

                    cols.Add(new t_sys_grid_column_setting()
                    {
                        flag = "PXGrid",
                        field = "base_price8",
                        title = "现批发价8",
                        editable = "1",
                        width = 120,
                        align = "right",
                        halign = "center",
                        formatter = "price",
                        editor = "editorAmount",
                        sortable = "1",
                        hidden = "0",
                        checkbox = "",

                        isPrint = "1",
                        styler = "",
                        orderIndex = 2,
                        operId = ""
                    });
                }
            }

            // The distribution price pair is gated by the schemeprice grant or the all grant. It
            // has no tiers and no difference columns.
            if (priceRights.Contains(PriceGrantType.all) ||
               priceRights.Contains(PriceGrantType.schemeprice))
            {
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "old_scheme_price",
                    title = "原配送价",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "scheme_price",
                    title = "现配送价",
                    editable = "1",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "editorAmount",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });
            }

            // This second check of the price grant appends the minimum sale price columns after
            // the distribution pair, so in the list they come after every member and wholesale
            // tier.
            if (priceRights.Contains(PriceGrantType.all) ||
               priceRights.Contains(PriceGrantType.price))
            {
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "old_sale_min_price",
                    title = "原最低售价",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                // The current minimum sale price is editable with editorAmount, the same as the
                // other current price columns.
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "sale_min_price",
                    title = "现最低售价",
                    editable = "1",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "editorAmount",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });
            }
            // The trade version lookup does not depend on price rights, so the counter price pair
            // below appears for any operator when this setting is "B".
            string varsion = sysSvs.GetSystemValByVarId("TradeVersions", "0", isCache:true);

            // String.Equals compares ordinally and is case-sensitive, so values such as "b" or "B
            // " do not match and the counter pair is skipped.
            if (varsion.Equals("B"))
            {
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "old_counter_price",
                    title = "原专柜价",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });

                // The current counter price is editable; the counter pair needs no price grant,
                // only the trade version above.
                cols.Add(new t_sys_grid_column_setting()
                {
                    flag = "PXGrid",
                    field = "counter_price",
                    title = "现专柜价",
                    editable = "1",
                    width = 120,
                    align = "right",
                    halign = "center",
                    formatter = "price",
                    editor = "editorAmount",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "",

                    isPrint = "1",
                    styler = "",
                    orderIndex = 2,
                    operId = ""
                });
            }

            // The two rate columns are appended on every call, whatever the rights or settings,
            // with hidden "1" so they start hidden. Their orderIndex values, 98 and 99, are the
            // only ones in this method other than 2.
            cols.Add(new t_sys_grid_column_setting()
            {
                flag = "PXGrid",
                field = "old_lyrate",
                title = "原联营扣率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "1",
                hidden = "1",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 98,
                operId = ""
            });

            // The current rate is the only one of the pair marked editable. It uses edRateNumber
            // instead of editorAmount, while keeping the price formatter and the hidden flag of
            // its old counterpart.
            cols.Add(new t_sys_grid_column_setting()
            {
                flag = "PXGrid",
                field = "lyrate",
                title = "现联营扣率",
                editable = "1",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edRateNumber",
                sortable = "1",
                hidden = "1",
                checkbox = "",

                isPrint = "1",
                styler = "",
                orderIndex = 99,
                operId = ""
            });
        }

    }
}
