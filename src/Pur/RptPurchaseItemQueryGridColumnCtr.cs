/*
 * Adds price-related columns to a report grid's column list according to the operator's price
 * rights, for a family of purchase reports told apart by the gridFlag string.
 * DealColumnsWithOperRights first picks orderIndex positions for the report type and builds eight
 * t_sys_grid_column_setting objects at those positions. It then asks OperGrantService for the
 * operator's PriceGrantType values and appends a subset chosen by those rights and gridFlag. It
 * only appends to cols and never removes, so calling it twice duplicates columns. A gridFlag
 * matched by no case, such as the null left by the parameterless constructor, adds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 商品汇总和商品明细表的公用
    /// </summary>
    public class RptPurchaseItemQueryGridColumnCtr : IGridColumnCtrl
    {
        /// <summary>
        /// Report identifier that selects column positions and which columns are added, and is
        /// copied into each new column's flag; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private string gridFlag;
        public RptPurchaseItemQueryGridColumnCtr()
        { 
            
        }

        public RptPurchaseItemQueryGridColumnCtr(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        /// <summary>
        /// 根据操作员权限类型，处理相应的列，只有「管控」或「全无」角色是可以查看权限。
        /// </summary>
        /// <param name="operId">操作员ID</param>
        /// <param name="cols">列集合</param>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            //以下为追加在不同的报表中的位置 
            int orderIndex1 = 4, orderIndex2 = 6, orderIndex3 = 8, orderIndex4 = 10, orderIndex5 = 11, orderIndex6 = 12;
            // The starting values are the RptPurchaseItemQueryItem layout, which any flag not
            // listed below, such as RptPurchaseDayQueryItem, keeps.
            int orderIndex7 = 15, orderIndex8 = 16;

            //对单个列进行「管控」 或 「全无」角色的处理，用于价格权限，需要根据不同的表格进行定义
            //售价管控： 其他的报错都会含有对价格的管控，此为最特殊的一种

            switch (gridFlag)
            {
                case "RptPurchaseItemQueryItem":
                    orderIndex1 = 4; orderIndex2 = 6; orderIndex3 = 8; orderIndex4 = 10; orderIndex5=11; orderIndex6=12;
                    orderIndex7=15; orderIndex8=16;
                    break;
                // Class and Brand move the amount columns earlier but keep orderIndex1 at 4 and
                // orderIndex7 at 15; sale_price is never added for them, so only the latter value
                // matters.
                case "RptPurchaseItemQueryClass":
                case "RptPurchaseItemQueryBrand":
                    orderIndex2=3; orderIndex3=5; orderIndex4=7; orderIndex5=8; orderIndex6=9;
                     orderIndex8=16;
                    break;
                // Supply and Branch keep orderIndex1, orderIndex7 and orderIndex8 at their
                // defaults of 4, 15 and 16.
                case "RptPurchaseItemQuerySupply":
                case "RptPurchaseItemQueryBranch":
                    orderIndex2 = 4; orderIndex3 = 6; orderIndex4 = 8; orderIndex5 = 9; orderIndex6 = 10;
                    break;
                // Sheet keeps the defaults, but none of the rights branches below add columns for
                // it, so its grid gets none of these.
                case "RptPurchaseItemQuerySheet":
                    break;
            }

            // All eight settings share the current gridFlag and an empty operId and are sortable,
            // printable and visible; they mostly differ in field, title, formatter and orderIndex.
            var colSalePrice = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "sale_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = orderIndex1,
                operId = "",
            };

            //以下为追加在不同的报表中的位置
            var colSubAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "sub_amt",
                title = "小计金额",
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
                orderIndex = orderIndex2,
                operId = ""
            };
            var colPiAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "pi_amt",
                title = "进货金额",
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
                orderIndex = orderIndex3,
                operId = ""
            };
            var colReturnAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "return_amt",
                title = "退货金额",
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
                orderIndex = orderIndex4,
                operId = ""
            };
            var colSaleAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "sale_amt",
                title = "销售金额",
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
                orderIndex = orderIndex5,
                operId = ""
            };
            var colPlusAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "plus_amt",
                title = "进销差额",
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
                orderIndex = orderIndex6,
                operId = ""
            };

            var colNoTaxAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "sub_amt_notax",
                title = "未税金额",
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
                orderIndex = orderIndex7,
                operId = ""
            };

            var colGiveAmt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "give_amt",
                title = "赠送金额",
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
                orderIndex = orderIndex8,
                operId = ""
            };

            // 只有「管控」或「全无」角色是可以查看权限
            var priceRightService = new OperGrantService();
            // Rights are checked in priority order: Supervision wins over everything, then Cost
            // and Price together give the combined set, and otherwise Cost and Price are handled
            // separately. Because both together are caught first, at most one of those last two
            // blocks runs. An operator with none of these rights gets no price columns.
            List<PriceGrantType> types = priceRightService.GetPriceRights(operId);

            //所有价格权限处理规则，
            //其一、若「售价和成本」的权限值是管控，则显示小计、销售、成本、差额、未税（详细表 还有售价）
            //其二、若「售价和成本」的权限值是无，则「成本」则显示，其他的权限值不显示相关金额。小计（不含税金额.）。详细表还有售价。

            //这是权限为管控的情况
            if (types.Contains(PriceGrantType.Supervision))
            {
                //不同的表格，有可能包含售价这一列的显示处理
                switch (gridFlag)
                {
                    // The item-level report gets all eight columns, including sale_price and
                    // give_amt.
                    case "RptPurchaseItemQueryItem":
                        cols.Add(colSalePrice);
                        cols.Add(colSubAmt);
                        cols.Add(colPiAmt);
                        cols.Add(colReturnAmt);
                        cols.Add(colSaleAmt);
                        cols.Add(colPlusAmt);
                        cols.Add(colNoTaxAmt);
                        cols.Add(colGiveAmt);
                        break;
                    // The aggregate reports get the six amount columns without sale_price, and
                    // among them only Class also gets give_amt. RptPurchaseDayQueryItem appears
                    // only here, so it gets columns solely under Supervision, at the default
                    // positions.
                    case "RptPurchaseItemQueryClass":
                    case "RptPurchaseItemQueryBrand":
                    case "RptPurchaseItemQuerySupply":
                    case "RptPurchaseItemQueryBranch":
                    case "RptPurchaseDayQueryItem":
                        cols.Add(colSubAmt);
                        cols.Add(colPiAmt);
                        cols.Add(colReturnAmt);
                        cols.Add(colSaleAmt);
                        cols.Add(colPlusAmt);
                        cols.Add(colNoTaxAmt);
                        if (gridFlag == "RptPurchaseItemQueryClass")
                        {
                            cols.Add(colGiveAmt);
                        }
                        break;
                    case "RptPurchaseItemQuerySheet":
                        break;
                }


            }
            //这是权限为成本和售价的情况
            else if (types.Contains(PriceGrantType.Cost) && types.Contains(PriceGrantType.Price))
            { 
                //不同的表格，有可能包含售价这一列的显示处理
                switch (gridFlag)
                {
                    // With Cost and Price but not Supervision, give_amt is left out everywhere,
                    // and the aggregate reports also lose sub_amt_notax.
                    case "RptPurchaseItemQueryItem":
                        cols.Add(colSalePrice);
                        cols.Add(colSubAmt);
                        cols.Add(colPiAmt);
                        cols.Add(colReturnAmt);
                        cols.Add(colSaleAmt);
                        cols.Add(colPlusAmt);
                        cols.Add(colNoTaxAmt);
                        break;
                    case "RptPurchaseItemQueryClass":
                    case "RptPurchaseItemQueryBrand":
                    case "RptPurchaseItemQuerySupply":
                    case "RptPurchaseItemQueryBranch":
                        cols.Add(colSubAmt);
                        cols.Add(colPiAmt);
                        cols.Add(colReturnAmt);
                        cols.Add(colSaleAmt);
                        cols.Add(colPlusAmt);
                        break;
                    case "RptPurchaseItemQuerySheet":
                        break;
                }
            }
            else
            {
                // Cost without Price shows the cost-side amounts (subtotal, purchase, return and
                // untaxed) but hides sale_price, sale_amt and plus_amt; Class is again the only
                // aggregate report that gets give_amt.
                if (types.Contains(PriceGrantType.Cost))
                {
                    switch (gridFlag)
                    {
                        case "RptPurchaseItemQueryItem":
                            cols.Add(colSubAmt);
                            cols.Add(colPiAmt);
                            cols.Add(colReturnAmt);
                            cols.Add(colNoTaxAmt);
                            cols.Add(colGiveAmt);
                            break;
                        case "RptPurchaseItemQueryClass":
                        case "RptPurchaseItemQueryBrand":
                        case "RptPurchaseItemQuerySupply":
                        case "RptPurchaseItemQueryBranch":
                            cols.Add(colSubAmt);
                            cols.Add(colPiAmt);
                            cols.Add(colReturnAmt);
                            cols.Add(colNoTaxAmt);
                            if (gridFlag == "RptPurchaseItemQueryClass")
                            {
                                cols.Add(colGiveAmt);
                            }
                            break;
                    }
                }
                // Price without Cost adds only the sale-side columns: sale_price and sale_amt for
                // the item report, and sale_amt alone for the aggregate reports.
                if (types.Contains(PriceGrantType.Price))
                {
                    switch (gridFlag)
                    {
                        case "RptPurchaseItemQueryItem":
                            cols.Add(colSalePrice);
                            cols.Add(colSaleAmt);
                            break;
                        case "RptPurchaseItemQueryClass":
                        case "RptPurchaseItemQueryBrand":
                        case "RptPurchaseItemQuerySupply":
                        case "RptPurchaseItemQueryBranch":
                            cols.Add(colSaleAmt);
                            break;
                        default:
                            break;
                    }
                }
                

            }

        }
    }
}
