/*
 * Builds the lists of open voucher numbers a branch may act on for direct transfers, renders a
 * transfer-out voucher as HTML for a receipt printer or as text for a Bluetooth printer, and
 * exposes direct-transfer settings read from _doSetSrv. The two query methods share one scoping
 * rule: for branch "0000" the scope is either that branch alone or every branch granted for
 * areaNo, chosen by AreaGarritixInOut for area accounts and by GarritixInOut otherwise, while any
 * other branch sees only itself. Both query methods order in the database, load the rows, then
 * pass them to SortSheetNoListDY for an in-memory sort. Both print methods read
 * pos_print_item_subno to choose whether item rows show item_subno or item_no.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 提供直调相关的DTO操作。
    /// </summary>
    public partial class DOAppService
    {
        /// <summary>
        /// 获取调配指定机构的未执行的代要货单据号列表（一单一单地对应显示，代替原来调配指定的方法）
        /// </summary>
        /// <param name="tradeType">要货类型：DY、HQ、AP、FH都查。</param>
        /// <param name="curBranchNo">当前机构</param>
        /// <param name="isArea">是否总部（区域调入主机构）</param>
        /// <param name="areaNo">当前账号关联区域</param>
        /// <param name="query"></param>
        /// <param name="orderBy"></param>
        /// <param name="asc"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        private List<DOVoucherNoDTO> QuerySheetNoListForDYOnWareHouse(string tradeType, string curBranchNo, bool isArea, string areaNo, string query, Expression<Func<DOVoucherNoDTO, object>> orderBy, bool asc, int? pageIndex, int? pageSize, out int total, string sort = null)
        {
            total = 0;
            IOperGrantService grantSrv = new OperGrantService();
            List<string> filterBranchsNo = new List<string>();
            // Only the literal branch number "0000" can take the grant-based branch list; every
            // other branch is limited to itself, plus its warehouse branches added below.
            if (curBranchNo == "0000")
            {

                if (isArea)
                {
                    // For area accounts the switch narrows the scope. With AreaGarritixInOut on, only
                    // the current branch counts; with it off, every branch granted for areaNo
                    // does. For non-area accounts the sense is reversed: GarritixInOut on widens to the
                    // granted branches.
                    if (this.AreaGarritixInOut)
                    {
                        filterBranchsNo = new List<string>() { curBranchNo };
                    }
                    else
                    {
                        filterBranchsNo = grantSrv.GetGrantBranch1("", "0000", isArea, areaNo).GrantBranchNoList();
                    }
                }
                else
                {
                    if (this.GarritixInOut)
                    {
                        filterBranchsNo = grantSrv.GetGrantBranch1("", "0000", isArea, areaNo).GrantBranchNoList();
                    }
                    else
                    {
                        filterBranchsNo = new List<string>() { curBranchNo };
                    }

                }
            }
            else
            {
                filterBranchsNo = new List<string>() { curBranchNo };
            }
            //添加经营库机构
            List<string> storeBranNo = grantSrv.GetBranchWarehouse(filterBranchsNo).GrantBranchNoList();
            // Warehouse branches linked to the scoped branches are appended only when the lookup
            // returns some, so a null or empty result leaves the list as it was. Duplicates are
            // kept, and Contains treats them like single entries.
            if (storeBranNo != null && storeBranNo.Count > 0)
                filterBranchsNo = filterBranchsNo.Concat(storeBranNo).ToList();


            // Rows come from two sources, one matched on d_branch_no and the other on branch_no;
            // Union merges them and drops rows present in both. This query is only a starting
            // point, since each branch below assigns result again.
            var result = imVoucherNoPQueryable(query).Where(t => filterBranchsNo.Contains(t.d_branch_no)).Union
                (
                    imVoucherNoIQueryable(query).Where(t => filterBranchsNo.Contains(t.branch_no))
                );
            // The scope is resolved a second time here and result is rebuilt from it, so the query
            // that reaches the ordering step is the one chosen in this block.
            if (curBranchNo == "0000")
            {

                if (isArea)
                {
                    if (this.AreaGarritixInOut)
                    {
                        // This case matches curBranchNo alone, so warehouse branches of "0000",
                        // which filterBranchsNo holds for the same case, do not take part.
                        result = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo).Union
                            (
                                imVoucherNoIQueryable(query).Where(t => t.branch_no == curBranchNo)
                            );
                    }
                    else
                    {
                        // The warehouse lookup runs only when the granted list is non-empty;
                        // otherwise branchNoList is used exactly as GetGrantBranch1 returned it.
                        var branchNoList = grantSrv.GetGrantBranch1("", "0000", isArea, areaNo).GrantBranchNoList(); ;
                        //添加经营库机构
                        if (branchNoList != null && branchNoList.Count > 0)
                        {
                            storeBranNo = grantSrv.GetBranchWarehouse(branchNoList).GrantBranchNoList();
                            if (storeBranNo != null && storeBranNo.Count > 0)
                                branchNoList = branchNoList.Concat(storeBranNo).ToList();
                        }

                        result = imVoucherNoPQueryable(query).Where(t => branchNoList.Contains(t.d_branch_no)).Union
                            (
                                imVoucherNoIQueryable(query).Where(t => branchNoList.Contains(t.branch_no))
                            );
                    }
                }
                else
                {
                    if (this.GarritixInOut)
                    {
                        var branchNoList = grantSrv.GetGrantBranch1("", "0000", isArea, areaNo).GrantBranchNoList();
                        //添加经营库机构
                        if (branchNoList != null && branchNoList.Count > 0)
                        {
                            storeBranNo = grantSrv.GetBranchWarehouse(branchNoList).GrantBranchNoList();
                            if (storeBranNo != null && storeBranNo.Count > 0)
                                branchNoList = branchNoList.Concat(storeBranNo).ToList();
                        }

                        result = imVoucherNoPQueryable(query).Where(t => branchNoList.Contains(t.d_branch_no)).Union
                            (
                                imVoucherNoIQueryable(query).Where(t => branchNoList.Contains(t.branch_no))
                            );
                    }

                    // For non-area "0000" accounts the query kept is this one, built from
                    // filterBranchsNo, which already holds the granted branches or the current
                    // branch, chosen by GarritixInOut, plus their warehouse branches.
                    result = imVoucherNoPQueryable(query).Where(t => filterBranchsNo.Contains(t.d_branch_no)).Union
                         (
                             imVoucherNoIQueryable(query).Where(t => filterBranchsNo.Contains(t.branch_no))
                         );


                }
            }
            else
            {
                // Same query as the starting one: the current branch plus its warehouse branches,
                // matched on either branch column.
                result = imVoucherNoPQueryable(query).Where(t => filterBranchsNo.Contains(t.d_branch_no)).Union
                    (
                        imVoucherNoIQueryable(query).Where(t => filterBranchsNo.Contains(t.branch_no))
                    );
            }

            // A caller-supplied key sorts in the direction given by asc; without one the newest
            // work_date comes first.
            if (orderBy != null)
            {
                if (asc)
                {
                    result = result.OrderBy(orderBy);
                }
                else
                {
                    result = result.OrderByDescending(orderBy);
                }
            }
            else
            {
                result = result.OrderByDescending(e => new { work_date = e.work_date });
            }
            // ToList runs the query here, so the sort and filter that follow work on the loaded
            // rows in memory.
            var entities = result.ToList();

            // SortSheetNoListDY gets the loaded list together with sort and asc, so it can reorder
            // what the database returned.
            entities = SortSheetNoListDY(entities, sort, asc);

            //获取配置设置的代要货提前提示天数
            var inShDayStr = base.sysSetSrv.GetSystemValByVarId("in_sheet_day");
            // When in_sheet_day is set it must parse as an integer, since int.Parse throws
            // otherwise, and only rows that can be acted on and fall inside the window stay.
            // Example: "7" read on the 10th gives a cutoff of the 3rd at midnight, so a row dated
            // the 2nd is dropped even when can_do is true. An empty setting drops nothing.
            if (!string.IsNullOrEmpty(inShDayStr))
            {
                DateTime dtFrom = DateTime.Today.AddDays(-int.Parse(inShDayStr));
                // can_do is read through .Value, so a row whose can_do is null throws here rather
                // than being filtered out.
                entities = entities.Where(t =>
                {
                    //如果能发、满足天数就返回
                    if (t.can_do.Value && t.work_date >= dtFrom)
                        return true;
                    //否则不能显示
                    return false;
                }).ToList();
            }

            return entities;
        }

        /// <summary>
        /// 获取调配指定机构的未执行的代要货单据号列表
        /// </summary>
        /// <param name="tradeType">要货类型：DY、HQ、AP、FH都查。</param>
        /// <param name="curBranchNo"></param>
        /// <param name="isArea">是否总部（区域调入主机构）</param>
        /// <param name="areaNo">当前账号关联区域</param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<DOVoucherNoDTO> QuerySheetNoListForYD(string tradeType, string curBranchNo, bool isArea, string areaNo, string query, Expression<Func<DOVoucherNoDTO, object>> orderBy, bool asc, int? pageIndex, int? pageSize, out int total, string sort = null)
        {
            total = 0;
            //过滤通用的
            var dbQueryable = getImVoucherNoQueryable("YD", query).Where(t => t.d_branch_no == curBranchNo);
            //添加额外过滤的条件
            if (curBranchNo == "0000")
            {

                // Same scope rule as the DY list: area accounts follow AreaGarritixInOut, others
                // follow GarritixInOut, and only branch "0000" can reach the granted branches.
                if (isArea)
                {
                    if (this.AreaGarritixInOut)
                    {
                        dbQueryable = getImVoucherNoQueryable("YD", query).Where(t => t.d_branch_no == curBranchNo);
                    }
                    else
                    {
                        IOperGrantService grantSrv = new OperGrantService();
                        // An empty granted list makes Contains match nothing, so the result is
                        // then empty.
                        var branchNoList = grantSrv.GetGrantBranch1("", "0000", isArea, areaNo).GrantBranchNoList(); ;
                        dbQueryable = getImVoucherNoQueryable("YD", query).Where(t => branchNoList.Contains(t.d_branch_no));
                    }
                }
                else
                {
                    if (this.GarritixInOut)
                    {
                        IOperGrantService grantSrv = new OperGrantService();
                        var branchNoList = grantSrv.GetGrantBranch1("", "0000", isArea, areaNo).GrantBranchNoList(); ;
                        dbQueryable = getImVoucherNoQueryable("YD", query).Where(t => branchNoList.Contains(t.d_branch_no));
                    }
                    else
                    {
                        dbQueryable = getImVoucherNoQueryable("YD", query).Where(t => t.d_branch_no == curBranchNo);
                    }
                }
            }
            else
            {
                dbQueryable = getImVoucherNoQueryable("YD", query).Where(t => t.d_branch_no == curBranchNo);
            }

            if (orderBy != null)
            {
                if (asc)
                {
                    dbQueryable = dbQueryable.OrderBy(orderBy);
                }
                else
                {
                    dbQueryable = dbQueryable.OrderByDescending(orderBy);
                }
            }
            else
            {
                dbQueryable = dbQueryable.OrderByDescending(e => new { work_date = e.work_date });
            }
            // Distinct removes duplicate rows before loading; the loaded list then goes through
            // SortSheetNoListDY as in the DY list.
            var entities = dbQueryable.Distinct().ToList();

            entities = SortSheetNoListDY(entities, sort, asc);

            // Unlike the DY list, no in_sheet_day date window is applied to these rows.
            return entities;
        }

        /// <summary>
        /// 小票机打印
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, DOMasterDTO master, List<DODetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();
            // An empty or null title is replaced on printDto itself, so the caller also sees the
            // default title after the call.
            if(string.IsNullOrEmpty(printDto.title))
            {
                printDto.title = "直调出库单";
            }
            // The outer table has two columns: header lines span both, while the total row puts
            // the label in one and the amount in the other. Width and font size come from
            // printDto.
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + WebUtility.HtmlEncode(printDto.title) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // Trim is called on sheet_no and on both branch names, so these must be non-null. The
            // operator names and memo are only encoded, not trimmed.
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调入:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // A missing work_date prints as an empty value instead of throwing.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + WebUtility.HtmlEncode(master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The item lines go into a nested table at 97% width that sits inside one outer cell
            // spanning both columns.
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            // pos_print_item_subno defaults to "0"; only "1" switches the code column to
            // item_subno. The same setting is read again for each detail row below.
            if (this._sysSetSrv.GetSystemValByVarId("pos_print_item_subno", "0", true) == "1")
            {
                sb.Append("<tr><td style=\"width:70%\">自编码/品名(单位)</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:70%\">货号/品名(单位)</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            }


            decimal totalQty = 0;
            foreach (var detail in details)
            {
                if (this._sysSetSrv.GetSystemValByVarId("pos_print_item_subno", "0", true) == "1")
                {
                    // Each item takes two rows: the code followed by a slash on its own full-width
                    // row, then the name and unit beside the quantity.
                    sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(detail.item_subno.Trim()) + "/</td></tr>");
                }
                else
                {
                    sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(detail.item_no.Trim()) + "/</td></tr>");
                }

                // The quantity is rounded to two decimals for display, and the total adds these
                // rounded values, so the printed total equals the sum of the printed lines.
                // Example: 1.236 and 2.347 print as 1.24 and 2.35 and total 3.59, whereas rounding
                // the raw sum 3.583 would print 3.58.
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(detail.item_name.Trim()) + "(" + WebUtility.HtmlEncode(detail.unit_no.Trim()) + ")</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim() + "</td></tr>");
                totalQty += Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The trailing &nbsp; keeps a space between the right-aligned total and the cell edge.
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + totalQty.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            // The two signature rows are 50px high to leave room for handwriting.
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");

            // The HTML is handed back through printDto.content; the method itself returns nothing.
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// 直调打印为蓝牙
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override string CreateBluetoothPrintContent(DOMasterDTO master, List<DODetailDTO> details)
        {
            // Output is collected as bytes produced by BluetoothPrintHelper and turned into a
            // string only at the end.
            List<byte> lsPrint = new List<byte>();

            BluetoothPrintHelper printHelper = new BluetoothPrintHelper();
            lsPrint.AddRange(printHelper.GetText("直调出库单\n"));

            //No，调出，调入，审核时间，制单人，审核人
            StringBuilder sb = new StringBuilder();
            // The header lines are gathered into one string, dash lines included, and passed
            // through GetText once further down.
            sb.Append(printHelper.DashLine);
            sb.Append("No:" + master.sheet_no + "\n");
            sb.Append("调出:" + master.branch_name.Trim() + "\n");
            sb.Append("调入:" + master.d_branch_name.Trim() + "\n");
            sb.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");

            // The company line is added only when pos_print_cor_name is "1"; its default is "0".
            if (this._sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true) == "1")
            {
                // All t_sys_customer rows are loaded and the first row's name is used; an empty
                // table prints an empty company name.
                var sm = this.Repository.t_sys_customer.ToList();
                string companyName = sm.Count > 0 ? sm[0].name : "";
                sb.Append("公司名称:" + companyName + "\n");
            }

            sb.Append(printHelper.DashLine);
            lsPrint.AddRange(printHelper.GetText(sb.ToString()));

            decimal totalRealQty = 0;

            //显示明细列
            bool usedItemSubno = this._sysSetSrv.GetSystemValByVarId("pos_print_item_subno", "0", true) == "1";
            if (usedItemSubno)
            {
                // The newline sits inside the right-hand text, so each two-column row ends its own
                // line.
                lsPrint.AddRange(printHelper.GetTwoColumn("自编码/品名", "数量\n"));
            }
            else
            {
                lsPrint.AddRange(printHelper.GetTwoColumn("货号/品名", "数量\n"));
            }

            foreach (var detail in details)
            {
                if (usedItemSubno)
                {
                    lsPrint.AddRange(printHelper.GetText(detail.item_subno.Trim() + "/" + detail.item_name + "\n"));
                }
                else
                {
                    lsPrint.AddRange(printHelper.GetText(detail.item_no.Trim() + "/" + detail.item_name + "\n"));
                }

                // Each quantity goes on its own line in the right column, with an empty left
                // column, formatted to two decimals.
                lsPrint.AddRange(
                    printHelper.GetTwoColumn("", Convert.ToDecimal(detail.real_qty).ToString("0.00") + "\n")
                    );

                // The total adds each quantity rounded to two decimals, the same way as the HTML
                // receipt.
                totalRealQty += Math.Round(Convert.ToDecimal(detail.real_qty), 2);

            }

            lsPrint.AddRange(printHelper.GetText(printHelper.DashLine));
            lsPrint.AddRange(
                printHelper.GetTwoColumn("合计:", totalRealQty.ToString() + "\n")
                );
            lsPrint.AddRange(printHelper.GetText("备注:" + master.memo + "\n"));

            // The trailing newlines leave blank lines under each signature label.
            lsPrint.AddRange(printHelper.GetText("取货人签名:\n\n\n\n"));
            lsPrint.AddRange(printHelper.GetText("收货人签名:\n\n\n\n"));


            // The collected bytes are decoded as UTF-8, so the caller receives the content as a
            // string, not as the byte list.
            string printContent = Encoding.UTF8.GetString(lsPrint.ToArray());
            return printContent;

        }

        /// <summary>
        /// 配置参数：直调是否启用复核
        /// </summary>
        public bool TransApprArea
        {
            // Each setting in this block is read from _doSetSrv on every access and nothing is
            // cached here, so a changed value shows on the next read.
            get
            {
                return this._doSetSrv.TransApprArea();
            }

        }

        /// <summary>
        /// 配置参数：直调是否启用总部审批
        /// </summary>
        public bool TransApprHQ
        {
            get
            {
                return this._doSetSrv.TransApprHQ();
            }
        }



        /// <summary>
        /// 配置参数：允许快速发货提示
        /// </summary>
        public bool GarritixFastIn
        {
            get
            {
                return this._doSetSrv.GarritixFastIn();
            }
        }

        /// <summary>
        /// 配置参数：缺少价格的警告方式
        /// </summary>
        public string NoPriceWarning
        {
            // This setting is a string rather than a flag, so callers compare it against the
            // values the settings service returns.
            get
            {
                return this._doSetSrv.NoPriceWarning();
            }
        }

        /// <summary>
        /// 配置参数：直调代要货自动计算价，进价、售价
        /// </summary>
        public bool AutoCalcPrice
        {
            get
            {
                return this._doSetSrv.AutoCalcPrice();
            }
        }


        /// <summary>
        /// 配置参数：直调忽略商品批次管理
        /// </summary>
        public bool IgnoreItemBatch
        {
            get
            {
                return this._doSetSrv.IgnoreItemBatch();
            }
        }
        

        /// <summary>
        /// 配置参数：直调代要货单据只允许一单
        /// </summary>
        public bool DySheetOne
        {
            get
            {
                return this._doSetSrv.DySheetOne();
            }
        }

        /// <summary>
        /// 配置参数：代要货提前备货提示
        /// </summary>
        public bool DoAlertDy
        {
            get
            {
                return this._doSetSrv.DoAlertDy();
            }
        }

        /// <summary>
        /// 配置参数：区域允许代要货调入调出
        /// </summary>
        public bool AreaGarritixInOut
        {
            get
            {
                // Both voucher-number queries read this to decide, for area accounts on branch
                // "0000", whether only that branch or every granted branch is listed.
                return this._doSetSrv.AreaGarritixInOut();
            }
        }

        /// <summary>
        /// 配置参数：直调代要货需具备开户机构权限才可以发货
        /// </summary>
        public bool NeedGoodOpenBranch
        {
            get
            {
                return this._doSetSrv.NeedGoodOpenBranch();
            }
        }

        /// <summary>
        /// 配置参数：要货单主机构允许补货需求中的商品（汇总所有门店包括自己定义）我的单据只能执行一次
        /// </summary>
        public bool ApSheetOnce
        {
            get
            {
                return this._doSetSrv.ApSheetOnce();
            }
        }

        /// <summary>
        /// 配置参数：商品启用直调参考价
        /// </summary>
        public bool DOReferPrice
        {
            get
            {
                return this._doSetSrv.DOReferPrice();
            }
        }

        /// <summary>
        /// 配置参数：直调, 未发货然后显示样式
        /// </summary>
        public string ShowNotPrintStyle
        {
            get
            {
                return this._doSetSrv.ShowNotPrintStyle();
            }
        }

        /// <summary>
        /// 配置参数：调出库存为负提示
        /// </summary>
        public string PromptPreStockZero
        {
            get
            {
                // String-valued like NoPriceWarning, so callers test its value rather than a true
                // or false result.
                return this._doSetSrv.PromptPreStockZero();
            }
        }

        /// <summary>
        /// 配置参数：直调价格比较方式
        /// </summary>
        public string DoPriceCompare
        {
            get
            {
                // Also string-valued; it is returned from _doSetSrv unchanged.
                return this._doSetSrv.DoPriceCompare();
            }
        }

        /// <summary>
        /// 配置参数：冷链商品管理
        /// </summary>
        public bool ColdChainFunc
        {
            get
            {
                return this._doSetSrv.ColdChainFunc();
            }
        }
    }
}
