/*
 * Builds the column list for the RptItemQuery report grid from the price rights of one operator.
 * DealColumnsWithOperRights first runs the base implementation on the same list. It then defines
 * one setting per price field and appends only those that the operator's grants from
 * OperGrantService allow. Operators holding PURCHASEADJUSTPRICE receive every price column, while
 * all other operators receive columns grant by grant. Two helpers extend the same list in place:
 * addColumn appends eight numbered wholesale price columns after the highest existing orderIndex,
 * and addSupcustCols appends three supplier columns. Every change mutates the list passed in, and
 * nothing is returned.
 */
using System.Collections.Generic;

using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Grid column controller for the item query report; its one override extends the base column
    /// handling with price and supplier columns.
    /// </summary>
    public class RptItemQueryGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Works only by appending to cols. The operId value selects both the operator record and
        /// the price grants, so the columns added depend on those grants, on two system settings
        /// and on the operator's branch.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // 公共列表
            base.DealColumnsWithOperRights(operId, cols);

            BranchService branchService = new BranchService();
            OperService operService = new OperService();
            // The operator record is read here only for its branch number, which is used in the
            // next step.
            t_sys_operator op = operService.GetOperator(operId);

            // Operator 1001 is mapped to branch 0000 whatever branch its record holds; branch 0000
            // also makes the supplier columns visible in the per-grant path below without asking
            // the branch service.
            string branch_no = operId == "1001" ? "0000" : op.branch_no;
            t_bd_branch_info branch = branchService.GetBranchInfo(branch_no);


            OperGrantService operGrantService = new OperGrantService();
            // Settings are built up front for every price field, and the grant checks further down
            // decide which of them reach cols. Each one carries the flag RptItemQuery, the same
            // value addColumn compares against the flag of cols[0]. Purchase price takes
            // orderIndex 9.
            t_sys_grid_column_setting adjustPriceCol = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "price",
                title = "进货价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            // Distribution price, orderIndex 10; outside the full-rights path it is added only
            // with the SCHEME grant.
            t_sys_grid_column_setting schemePrice = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "scheme_price",
                title = "配送价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // Minimum price, orderIndex 11; outside the full-rights path it is added together with
            // cost price under the HIGHPRICE grant.
            t_sys_grid_column_setting salemin = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "sale_min_price",
                title = "最低限价",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            // Retail price, orderIndex 12; outside the full-rights path it is added only with the
            // SALE grant.
            t_sys_grid_column_setting saleprice = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "sale_price",
                title = "零售价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            // The wholesale price shares orderIndex 13 with cost price and with the five numbered
            // wholesale columns below, so orderIndex alone does not tell these apart.
            t_sys_grid_column_setting baseprice = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "base_price",
                title = "批发价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            // Cost price is treated as a high-price column: the per-grant path shows it only with
            // HIGHPRICE.
            t_sys_grid_column_setting costprice = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "cost_price",
                title = "成本价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            // These base_price1 to base_price5 objects are added only in the full-rights path, and
            // only when is_show_baseprice is on. addColumn builds its own separate objects for
            // base_price1 to base_price8.
            t_sys_grid_column_setting base_price1 = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "base_price1",
                title = "批发价1",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            t_sys_grid_column_setting base_price2 = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "base_price2",
                title = "批发价2",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            t_sys_grid_column_setting base_price3 = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "base_price3",
                title = "批发价3",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            t_sys_grid_column_setting base_price4 = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "base_price4",
                title = "批发价4",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            t_sys_grid_column_setting base_price5 = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "base_price5",
                title = "批发价5",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            // The member price columns take orderIndex 14 through 18 and are always added as one
            // group of five.
            t_sys_grid_column_setting memberprice = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "vip_price",
                title = "会员价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            t_sys_grid_column_setting vip_price2 = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "vip_price2",
                title = "会员价2",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            t_sys_grid_column_setting vip_price3 = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "vip_price3",
                title = "会员价3",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            t_sys_grid_column_setting vip_price4 = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "vip_price4",
                title = "会员价4",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };
            t_sys_grid_column_setting vip_price5 = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "vip_price5",
                title = "会员价5",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            // Gross profit rate is the one column here that uses the percent formatter. In the
            // per-grant path it needs both SALE and HIGHPRICE.
            t_sys_grid_column_setting grossProfitrate = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "gross_profit_rate",
                title = "毛利率",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "percent",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = ""
            };
            // Latest purchase price takes orderIndex 9, the same as purchase price, and is always
            // added together with that column.
            t_sys_grid_column_setting lastValidPrice = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "last_valid_price",
                title = "最新进价",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            // Each Contains check below tests a single grant. An operator with no grants at all
            // therefore gets only the base columns, plus the supplier columns if the branch test
            // at the end passes.
            List<PriceGrantType> adjustPrices = operGrantService.GetPriceRights(operId);
            // PURCHASEADJUSTPRICE outranks every finer grant. This branch adds all price columns
            // and the supplier columns without any branch check, and it skips the per-grant checks
            // entirely.
            if (adjustPrices.Contains(PriceGrantType.PURCHASEADJUSTPRICE))//进货调价浏览权限 
            {
                ISysSettingService sysSettingService = new SysSettingService();
                // In this path, is_show_baseprice governs only the five numbered wholesale columns
                // added below.
                bool flag = sysSettingService.ShowSysVarId("is_show_baseprice");

                // The order of these Add calls is the order in which the entries sit in cols.
                cols.Add(adjustPriceCol);
                cols.Add(saleprice);
                cols.Add(memberprice);
                cols.Add(schemePrice);
                cols.Add(baseprice);
                cols.Add(costprice);
                cols.Add(lastValidPrice);
                if (flag)
                {
                    cols.Add(base_price1);
                    cols.Add(base_price2);
                    cols.Add(base_price3);
                    cols.Add(base_price4);
                    cols.Add(base_price5);
                }
                
                cols.Add(salemin);
                cols.Add(vip_price2);
                cols.Add(vip_price3);
                cols.Add(vip_price4);
                cols.Add(vip_price5);
                cols.Add(grossProfitrate);
                // addColumn may append eight further wholesale columns, depending on
                // add_rpt_baseprice and on the flag of cols[0]; the supplier columns are appended
                // after them.
                addColumn(cols);
                addSupcustCols(cols);
            }
            else
            {
                // Per-grant path: each grant adds its own columns independently, so an operator
                // holding several grants gets the union of their columns.
                if (adjustPrices.Contains(PriceGrantType.PURCHASE)) //进价权限
                {
                    cols.Add(adjustPriceCol);
                    cols.Add(lastValidPrice);
                }

                if (adjustPrices.Contains(PriceGrantType.SALE))     //零价权限
                {
                    cols.Add(saleprice);
                }

                if (adjustPrices.Contains(PriceGrantType.VIP))  //会员价权限
                {
                    cols.Add(memberprice);
                    cols.Add(vip_price2);
                    cols.Add(vip_price3);
                    cols.Add(vip_price4);
                    cols.Add(vip_price5);
                }

                // HIGHPRICE reveals both the minimum price and the cost price.
                if (adjustPrices.Contains(PriceGrantType.HIGHPRICE))    //高价权限    
                {
                    cols.Add(salemin);
                    cols.Add(costprice);
                }
                // Gross profit is shown only when both retail price and high-price rights are
                // held; either grant alone does not add it.
                if (adjustPrices.Contains(PriceGrantType.SALE) && adjustPrices.Contains(PriceGrantType.HIGHPRICE))    //高价和零售价权限    
                {
                    cols.Add(grossProfitrate);
                }
                // In the per-grant path, the eight extra wholesale columns from addColumn can be
                // reached only through the STATPRICE grant.
                if (adjustPrices.Contains(PriceGrantType.STATPRICE))  //批发价浏览拍
                {
                    cols.Add(baseprice);
                    addColumn(cols);
                }

                if (adjustPrices.Contains(PriceGrantType.SCHEME))  //配送价浏览拍
                {
                    cols.Add(schemePrice);

                }

                // Branch 0000, which includes operator 1001 through the mapping above, always sees
                // the supplier columns. Any other branch sees them only when GetIsSupVisible
                // returns the string "1".
                if (branch_no == "0000" || branchService.GetIsSupVisible(branch_no) == "1")
                {
                    addSupcustCols(cols);
                }
            }
        }



        ///<summary>
        ///添加批发价1-批发价8
        /// </summary>
        private void addColumn(List<t_sys_grid_column_setting> cols)
        {
            // cols must hold at least one entry, because the flag of the first entry is read; an
            // empty list makes this indexer throw ArgumentOutOfRangeException.
            string flag = cols[0].flag;
            // Only a list whose first entry belongs to RptItemQuery is extended; for any other
            // flag the method returns without changing cols.
            if (flag != "RptItemQuery")
                return;
            ISysSettingService sysSettingService = new SysSettingService();
            // The system setting add_rpt_baseprice must also be on; otherwise the list is left as
            // it was.
            bool addprice = sysSettingService.ShowSysVarId("add_rpt_baseprice");
            if (!addprice)
                return;


            // The orderIndex 0 given to these eight settings is replaced below before any of them
            // is added.
            t_sys_grid_column_setting basepriceCol1 = new t_sys_grid_column_setting()
            {
                flag = flag,
                field = "base_price1",
                title = "批发价1",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            t_sys_grid_column_setting basepriceCol2 = new t_sys_grid_column_setting()
            {
                flag = flag,
                field = "base_price2",
                title = "批发价2",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            t_sys_grid_column_setting basepriceCol3 = new t_sys_grid_column_setting()
            {
                flag = flag,
                field = "base_price3",
                title = "批发价3",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            t_sys_grid_column_setting basepriceCol4 = new t_sys_grid_column_setting()
            {
                flag = flag,
                field = "base_price4",
                title = "批发价4",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            t_sys_grid_column_setting basepriceCol5 = new t_sys_grid_column_setting()
            {
                flag = flag,
                field = "base_price5",
                title = "批发价5",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            t_sys_grid_column_setting basepriceCol6 = new t_sys_grid_column_setting()
            {
                flag = flag,
                field = "base_price6",
                title = "批发价6",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            t_sys_grid_column_setting basepriceCol7 = new t_sys_grid_column_setting()
            {
                flag = flag,
                field = "base_price7",
                title = "批发价7",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            t_sys_grid_column_setting basepriceCol8 = new t_sys_grid_column_setting()
            {
                flag = flag,
                field = "base_price8",
                title = "批发价8",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 0,
                operId = ""
            };
            // Finds the largest orderIndex already in cols, starting from 0. An entry whose
            // orderIndex is null is skipped, because a lifted greater-than comparison with null
            // yields false.
            int? orderIdx = 0;
            foreach (t_sys_grid_column_setting col in cols)
            {
                int? temp = col.orderIndex;
                if (temp > orderIdx)
                    orderIdx = col.orderIndex;
            }
            // The eight columns take consecutive indexes after that maximum; for example, a
            // maximum of 27 gives base_price1 index 28 and so on through base_price8 index 35. If
            // every existing index is null or not above 0, they get 1 to 8.
            orderIdx = orderIdx + 1;
            basepriceCol1.orderIndex = orderIdx; orderIdx = orderIdx + 1;
            basepriceCol2.orderIndex = orderIdx; orderIdx = orderIdx + 1;
            basepriceCol3.orderIndex = orderIdx; orderIdx = orderIdx + 1;
            basepriceCol4.orderIndex = orderIdx; orderIdx = orderIdx + 1;
            basepriceCol5.orderIndex = orderIdx; orderIdx = orderIdx + 1;
            basepriceCol6.orderIndex = orderIdx; orderIdx = orderIdx + 1;
            basepriceCol7.orderIndex = orderIdx; orderIdx = orderIdx + 1;
            basepriceCol8.orderIndex = orderIdx;
            // The columns are appended after all existing entries, in the same order as their
            // indexes.
            cols.Add(basepriceCol1);
            cols.Add(basepriceCol2);
            cols.Add(basepriceCol3);
            cols.Add(basepriceCol4);
            cols.Add(basepriceCol5);
            cols.Add(basepriceCol6);
            cols.Add(basepriceCol7);
            cols.Add(basepriceCol8);

        }


        /// <summary>
        /// 添加供应商列
        /// </summary>
        /// <param name="cols"></param>
        private void addSupcustCols(List<t_sys_grid_column_setting> cols)
        {
            // Main supplier takes orderIndex 19 and has an empty sortable value, unlike supplier
            // number and name, which take 26 and 27 and are sortable.
            t_sys_grid_column_setting main_supcust = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "main_supcust",
                title = "主供应商",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            t_sys_grid_column_setting supcust_no = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "supcust_no",
                title = "供应商编号",
                width = 90,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 26,
                operId = ""
            };
            t_sys_grid_column_setting supcust_name = new t_sys_grid_column_setting()
            {
                flag = "RptItemQuery",
                field = "supcust_name",
                title = "供应商名称",
                width = 120,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 27,
                operId = ""
            };

            // Each column is added only when List.Contains finds no equal entry. Contains uses the
            // Equals of t_sys_grid_column_setting, so whether a repeated call adds a duplicate
            // depends on how that type defines equality.
            if (!cols.Contains(main_supcust)) cols.Add(main_supcust);
            if (!cols.Contains(supcust_no)) cols.Add(supcust_no);
            if (!cols.Contains(supcust_name)) cols.Add(supcust_name);
        }
    }
}
