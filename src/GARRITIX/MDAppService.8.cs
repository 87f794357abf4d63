using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.DTO.BASIC;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class MDAppService
        : BaseBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public List<MDVoucherNoDTO> QuerySheetNoListForDY(string tradeType, string curBranchNo, bool isArea, string areaNo,
                                                          string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 0;
            if (curBranchNo == "0000")
            {
                if (isArea)
                {
                    IOperGrantService operGrant = new OperGrantService();
                    var branchNoList = operGrant.GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();
                    // The two sources are matched on different columns: d_branch_no for one and
                    // branch_no for the other. Union removes duplicate rows, so a voucher found in
                    // both appears once.
                    return imVoucherNoPQueryable(query).Where(t => branchNoList.Contains(t.d_branch_no))
                                  .Union(imVoucherNoIQueryable(query).Where(t => branchNoList.Contains(t.branch_no)))
                                  .ToList();
                }
                else
                {
                    // With GarritixInOut on, no branch filter applies and every voucher from both
                    // sources is returned.
                    if (GarritixInOut)
                    {
                        return imVoucherNoPQueryable(query)
                                  .Union(imVoucherNoIQueryable(query))
                                  .ToList();
                    }
                    else
                    {
                        return imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo)
                                  .Union(imVoucherNoIQueryable(query).Where(t => t.branch_no == curBranchNo))
                                  .ToList();
                    }
                }
            }
            else
            {
                // For any branch other than "0000" both sources are matched on d_branch_no, so
                // only vouchers whose d_branch_no is this branch are listed.
                return imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo)
                                  .Union(imVoucherNoIQueryable(query).Where(t => t.d_branch_no == curBranchNo))
                                  .ToList();
            }
        }

        /// <summary>
        /// 生成热敏打印的内容
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, MDMasterDTO master, List<MDDetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" +
                      printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" +
                      printDto.title + "</td></tr>");
            sb.Append(
                "<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, branch_name and d_branch_name are trimmed here, and each detail's item_no
            // and item_name in the loop below, so none of them may be null.
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调入:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // A null work_date prints as an empty value.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) +
                      "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append(
                "<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize +
                      ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal total = 0;
            foreach (var detail in details)
            {
                sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(detail.item_no.Trim()) + "/</td></tr>");
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(detail.item_name.Trim()) + "</td><td align=\"right\">" +
                          Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim() + "</td></tr>");
                // Each quantity is rounded to 2 places before it is added, so the total matches
                // the printed lines. For example, 1.005 and 2.004 print as 1.00 and 2.00
                // (Math.Round on decimal rounds half to even) and add up to 3.00, not 3.01.
                total += Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append(
                "<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + total.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }
        /// <summary>
        /// Each setting property calls _mdSetSrv on every read, and nothing is cached here.
        /// </summary>
        public bool TransApprArea
        {
            get
            {
                return _mdSetSrv.TransApprArea();
            }
        }

        public bool TransApprHQ
        {
            get
            {
                return _mdSetSrv.TransApprHQ();
            }
        }

        public bool GarritixInOut
        {
            get
            {
                return _mdSetSrv.GarritixInOut();
            }
        }

        public bool GarritixFastIn
        {
            get
            {
                return _mdSetSrv.GarritixFastIn();
            }
        }
        public bool NoPriceWarning
        {
            get
            {
                return _mdSetSrv.NoPriceWarning();
            }
        }
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items.Where(e => e.item_stock == "1").Where(e => e.sale_flag != "2");
            return items;
        }
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // This filter is the exact complement of GetValidQueryableItems, so change both
            // together.
            List<InnerItemInfo> allInvalidItems = items.Where(e => e.item_stock != "1"
                || e.sale_flag == "2").ToList();
            if (allInvalidItems.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            string[] outMsg = new string[4];
            outMsg[0] = string.Empty;
            outMsg[1] = string.Empty;
            outMsg[2] = string.Empty;
            outMsg[3] = string.Empty;
            msg = string.Empty;
            foreach (var info in allInvalidItems)
            {
                // The non-stock check runs first and continues, so an item that is both non-stock
                // and discontinued is listed only under 不管理库存.
                if (info.item_stock != "1")
                {
                    if (string.IsNullOrWhiteSpace(outMsg[1]))
                        outMsg[1] = "<br>不管理库存：";
                    outMsg[1] += string.Format("{0},", WebUtility.HtmlEncode(info.item_no));
                    continue;
                }
                if (info.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(outMsg[3]))
                        outMsg[3] = "<br>已淘汰：";
                    outMsg[3] += string.Format("{0},", WebUtility.HtmlEncode(info.item_no));
                    continue;
                }
            }

            if (!string.IsNullOrWhiteSpace(outMsg[0]))
            {
                // Drops the trailing comma. Items A and B give "<br>不管理库存：A,B。".
                outMsg[0] = outMsg[0].Substring(0, outMsg[0].Length - 1);
                msg += outMsg[0] + "。";
            }
            if (!string.IsNullOrWhiteSpace(outMsg[1]))
            {
                outMsg[1] = outMsg[1].Substring(0, outMsg[1].Length - 1);
                msg += outMsg[1] + "。";
            }
            if (!string.IsNullOrWhiteSpace(outMsg[2]))
            {
                outMsg[2] = outMsg[2].Substring(0, outMsg[2].Length - 1);
                msg += outMsg[2] + "。";
            }
            if (!string.IsNullOrWhiteSpace(outMsg[3]))
            {
                outMsg[3] = outMsg[3].Substring(0, outMsg[3].Length - 1);
                msg += outMsg[3] + "。";
            }
            // Returns true even when invalid items were found, so the caller learns of them only
            // through msg.
            return true;
        }
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is handled as an empty one and yields the not-found message.
            var items1 = items ?? new List<InnerItemInfo>();
            if (items1.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            if (items1.Count == 1)
            {
                var item = items1.First();
                // With exactly one match the checks run in this order, and the first failure sets
                // msg and returns 0. A bundled item is always rejected by the last check, so the
                // stock check only chooses which message a non-stock item gets.
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许直调出库！", itemNo);
                    return 0;
                }
                if (item.item_stock != "1" &&
                    item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生直调出库业务！", itemNo);
                    return 0;
                }
                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                if (item.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】是捆绑商品，禁止发生直调出库业务！", itemNo);
                    return 0;
                }
            }
            // With several matches no per-item message is produced. Discontinued or non-stock
            // items are dropped silently, and a bundled item is kept when its item_stock is "1".
            validItems = items1.Where(e => e.sale_flag != "2" && (e.item_stock == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Net result: items with item_stock "1" that are not discontinued, which is the same
            // rule as GetValidQueryableItems.
            var result = items.Where(e => e.sale_flag != "2" && e.item_stock == "1"
                && (e.item_stock == "1"
                || e.combine_sta == "1")).ToList();
            return result;
        }
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Unlike ValidateItems, a bundled item passes these checks. On success msg is left
            // unchanged.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (item.item_stock != "1"
                && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
    }
}
