/*
 * Extends the base column list for the member sales item-detail grid with extra columns chosen
 * from operator rights and system settings. After the base class processes the columns, it reads
 * the trade version, the rptsale_vip setting, the operator's price rights and the operator's
 * branch. Cost and gross-profit columns are added only with a purchase-price right and when the
 * branch rules allow cost to be seen. Birthday columns depend on trade version "2", and card-type
 * columns on rptsale_vip being "1". Columns are appended to the list passed in, so the caller's
 * list is changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleQueryItemDetailGridColumnCtrl : BaseGridColumnCtrl
    {

        /// <summary>
        /// Leaves gridFlag null, so every column added carries a null flag.
        /// </summary>
        public RptVipSaleQueryItemDetailGridColumnCtrl() { }


        /// <summary>
        /// Grid identifier copied into the flag of each column this class adds.
        /// </summary>
        private string gridFlag;

        /// <summary>
        /// Null until DealColumnsWithOperRights assigns them at the start of each call.
        /// </summary>
        private IOperService operSer = null;
        private IBranchService branchSer = null;

        public RptVipSaleQueryItemDetailGridColumnCtrl(string gridFlag)
        {
            this.gridFlag = gridFlag;
        }

        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first; the columns below are appended after it.
            base.DealColumnsWithOperRights(operId, cols);

            operSer = new Domain.Admin.Implement.OperService();
            branchSer = new Domain.Bas.Implement.BranchService();

            //交易版本
            var sysSettingService = new Domain.Admin.Implement.SysSettingService();
            string tradeVersion = sysSettingService.GetSystemValByVarId("TradeVersions");

            //包含VIP参数
            string rptsale_vip_val = sysSettingService.GetSystemValByVarId("rptsale_vip", "0");
            // Only the exact text "1" enables the card-type columns.
            bool is_rptsale_vip = rptsale_vip_val == "1" ? true : false;

            //列顺序 自定义
            int orderIndexCostAmt = 15;
            // Order positions for the cost and gross-profit columns; the birthday columns use 98
            // and 99, and the card-type columns use 20.
            int orderIndexAvgAmt = 16;

            //权限
            var operGrantService = new Domain.Admin.Implement.OperGrantService();
            var priceGrants = operGrantService.GetPriceRights(operId);

            //当前操作员
            var curOper = operSer.GetOperator(operId);

            //跨店查询显示VIP利润
            bool isShowVipProfit = sysSettingService.ShowSysVarId("vip_profit_cost_hid");

            // 总部和加盟店，不允许查看成本
            bool canViewCost = true;
            // Without an operator, or with one that has no branch code, curBranch stays null and
            // cost stays viewable, leaving the price rights as the only gate.
            t_bd_branch_info curBranch = null;
            if (curOper != null && (!string.IsNullOrWhiteSpace(curOper.branch_no)))
            {
                curBranch = branchSer.GetBranchInfo(curOper.branch_no);
            }

            if (curBranch != null && (!string.IsNullOrWhiteSpace(curBranch.branch_no)))
            {
                // Branches of trade type "8" or "3" lose the cost columns unless the
                // vip_profit_cost_hid setting check returns true.
                if (curBranch.trade_type == "8" || curBranch.trade_type == "3")
                {
                    canViewCost = false;
                    if (isShowVipProfit)
                    {
                        canViewCost = true;
                    }

                }
            }

            //参考成本价
            t_sys_grid_column_setting col_cost_amt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "cost_amt",
                title = "参考成本价",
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
                orderIndex = orderIndexCostAmt,
                operId = ""
            };

            //参考毛利
            t_sys_grid_column_setting col_avg_amt = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "avg_amt",
                title = "参考毛利",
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
                orderIndex = orderIndexAvgAmt,
                operId = ""
            };

            //宝宝生日
            t_sys_grid_column_setting col_baby_birthday = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "baby_birthday",
                title = "宝宝生日",
                width = 100,
                align = "center",
                halign = "center",
                formatter = "date",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 98,
                operId = ""
            };

            //预产期
            t_sys_grid_column_setting col_pre_birthdate = new t_sys_grid_column_setting()
            {
                flag = gridFlag,
                field = "pre_birthdate",
                title = "预产期",
                width = 100,
                align = "center",
                halign = "center",
                formatter = "date",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 99,
                operId = ""
            };

            // Either price right is enough, but canViewCost must also hold; both columns are
            // added, or neither.
            if (priceGrants.Contains(PriceGrantType.PurPrc) || priceGrants.Contains(PriceGrantType.VipReqPurPrc))
            {
                if (canViewCost)
                {
                    cols.Add(col_cost_amt);
                    cols.Add(col_avg_amt);
                }
            }

            // Only trade version "2" adds the birthday and due-date columns.
            if (tradeVersion == "2")
            {
                cols.Add(col_baby_birthday);
                cols.Add(col_pre_birthdate);
            }

            // The card-type columns are built only when enabled, unlike the other four, which are
            // always built and then added conditionally.
            if (is_rptsale_vip)
            {
                //卡类等级
                t_sys_grid_column_setting col_type_id = new t_sys_grid_column_setting()
                {
                    flag = gridFlag,
                    field = "type_id",
                    title = "卡类等级",
                    width = 100,
                    align = "center",
                    halign = "center",
                    formatter = "",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "0",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 20,
                    operId = ""
                };

                //卡类名称
                t_sys_grid_column_setting col_type_name = new t_sys_grid_column_setting()
                {
                    flag = gridFlag,
                    field = "type_name",
                    title = "卡类名称",
                    width = 100,
                    align = "center",
                    halign = "center",
                    formatter = "",
                    editor = "",
                    sortable = "1",
                    hidden = "0",
                    checkbox = "0",
                    isPrint = "1",
                    styler = "",
                    orderIndex = 20,
                    operId = ""
                };

                // Both card-type columns share orderIndex 20; they are appended with type_id
                // first.
                cols.Add(col_type_id);
                cols.Add(col_type_name);


            }

           

        }

    }
}
