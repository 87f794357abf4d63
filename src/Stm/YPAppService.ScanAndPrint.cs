/*
 * Partial service code that handles scanning and receipt printing for what its own printout labels
 * a pre-count sheet. GetScanDetail resolves a scanned code into one detail row. It first rewrites
 * codes that start with a configured prefix through FreshItemParse. It then narrows the item query
 * by the caller's expressions and an optional item-type filter, and validates and converts the
 * first match. GetItemNoTypeDesc supplies the type labels used in its rejection message.
 * QueryPalceItemInfoList returns a plain list of trimmed item numbers, which is the shape
 * WhereItemRange takes as its itemNos argument. CreatePosPrintContent writes an HTML receipt into
 * the DTO it is given.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService
    {
        /// <summary>
        /// Each known type character found anywhere in the input adds one label, in the fixed order
        /// of these checks rather than input order, so "A0" and "0A" both give the "0" label then
        /// the "A" label; a repeated character such as "00" still adds one label, and unknown
        /// characters add nothing.
        /// </summary>
        protected string GetItemNoTypeDesc(string itemNoTypes)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(itemNoTypes))
            {
                if (itemNoTypes.Contains("0"))
                    sb.Append("普通商品,");
                if (itemNoTypes.Contains("1"))
                    sb.Append("捆绑商品,");
                if (itemNoTypes.Contains("2"))
                    sb.Append("制单拆分,");
                if (itemNoTypes.Contains("3"))
                    sb.Append("制单组合,");
                if (itemNoTypes.Contains("4"))
                    sb.Append("自动转货,");
                if (itemNoTypes.Contains("A"))
                    sb.Append("混售商品,");
                if (itemNoTypes.Contains("P"))
                    sb.Append("自动加工,");
            }

            // Every label ends with a comma, so only the trailing one is trimmed; null or empty
            // input returns an empty string.
            if (sb.Length > 0)
                return sb.ToString().TrimEnd(',');
            else
                return sb.ToString();
        }

        /// <summary>
        /// Returns the trimmed item numbers stored for the place; an empty place_no returns an
        /// empty list without touching the repository.
        /// </summary>
        public List<string> QueryPalceItemInfoList(string place_no)
        {

            List<string> lstItemNo = new List<string>();
            if (string.IsNullOrEmpty(place_no))
                return lstItemNo;
            if (true && !string.IsNullOrEmpty(place_no))
            {
                lstItemNo=Repository.t_im_stock_target.Where(b => b.place_no == place_no).Select(b => b.item_no.Trim()).ToList();
            } 
            return lstItemNo;
        }

        /// <summary>
        /// When place choosing is off the query passes through unchanged. When it is on, an empty
        /// itemNos matches no rows at all instead of all rows.
        /// </summary>
        public virtual IQueryable<InnerItemInfo> WhereItemRange(IQueryable<InnerItemInfo> query, List<string> itemNos)
        {
            bool isOpenPalceChoose = IsOpenPalceChoose();
            if (!isOpenPalceChoose)
            {
                return query;
            }
            if (itemNos.Count > 0)
            {
                Expression<Func<InnerItemInfo, bool>> exprItems = x => itemNos.Contains(x.item_no);
                query = query.Where(exprItems);
            }
            else
            {
                Expression<Func<InnerItemInfo, bool>> exprItems = x => false;
                query = query.Where( exprItems);
            }
            return query;

        }


        public int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out YPDetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;
            // The fresh-item prefix is read from system settings, with "22" passed as its default.
            string sysFreshItemNo = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string freshItemNo = "";
            bool isFreshItemNo = false;
            bool isFresh = false;
            decimal freshItemWeight = 0;
            decimal freshItemMoney = 0;
            if (!string.IsNullOrEmpty(sysFreshItemNo) && itemNo.StartsWith(sysFreshItemNo))
            {
                FreshItemParse(sysFreshItemNo, itemNo.Trim(), out freshItemNo, out isFreshItemNo, out isFresh, out freshItemWeight, out freshItemMoney);
                // The scanned code is replaced only when parsing marks it as a fresh-item code;
                // otherwise the original code is looked up.
                if (isFreshItemNo)
                {
                    itemNo = freshItemNo;
                }
            }
            List<string> lstItemNo = new List<string>() { itemNo };
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");
            IQueryable<InnerItemInfo> query = GetInQueryableItems(stockNo, curOperId, lstItemNo);
            List<Expression<Func<InnerItemInfo, bool>>> lstWhereExpr = CreateScanWhereExpr(dicQueryParams);
            if (lstWhereExpr != null && lstWhereExpr.Count > 0)
            {
                foreach (var whereExpr in lstWhereExpr)
                    query = query.Where(whereExpr);
            }

            List<InnerItemInfo> items = query.ToList();
            // The type filter is applied only when exactly one item matched. An item is dropped
            // when its combine_sta appears as a substring of the filter, so filter "12" rejects
            // combine_sta "1" or "2".
            if (items.Count() == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    items = items.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                    if (items.Count == 0)
                    {
                        var combineDesc = GetItemNoTypeDesc(filterItemNoType);
                        // The message lists labels for the whole filter, not just the item's own
                        // type.
                        msg = "该商品【" + itemNo + "】属于【" + combineDesc + "】,不允许" + combineDesc + "发生业务！";
                        return 0;
                    }
                }
            }
            //step 1:是走组合拆分商品还是正常商品
            List<InnerItemInfo> lstWillSkuItem;
            // A result of 0 means validation failed and msg was set there; lstWillSkuItem holds
            // the candidates passed on to GetFirstItem.
            int iRsultStep1 = ValidateItems(items, itemNo, out lstWillSkuItem, ref msg);
            if (iRsultStep1 == 0)
                return 0;


            // step 3 : 获取首条明细
            InnerItemInfo b = GetFirstItem(itemNo, lstWillSkuItem);
            if (b != null)
            {
                detailDTO = Convert2TDetailDTO(b);
                // The scanned count fills all three quantity fields before RefreshScanDetailDTO
                // runs, so the refresh sees the same value in each.
                detailDTO.c_qty = count; detailDTO.f_qty = count; detailDTO.m_qty = count;
                RefreshScanDetailDTO(detailDTO);
                // Returns 1 with detailDTO set on success; on every 0 return, detailDTO stays null
                // and msg explains why.
                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }

        public override void CreatePosPrintContent(PosPrintDTO printDto, YPMasterDTO master, List<YPDetailDTO> details)
        {
            StringBuilder sbPrint = new StringBuilder();
            // The outer table has two columns; every row spans both, and the item list is nested
            // in a single inner cell.
            sbPrint.Append(@"<table border=""0""   class=""posprint""  style=""width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + @";"" cellpadding=""0"" cellspacing=""0"">");
            sbPrint.Append(@"<tr style=""height:" + printDto.titleHeight + @";""><td align=""center""  colspan=""2"">预盘单</td></tr>");
            sbPrint.Append(@"<tr><td  colspan=""2"" style=""white-space: nowrap;overflow:hidden"">---------------------------------------------</td></tr>");
            // Text fields from the master and details are HTML-encoded, so characters such as <
            // appear as text rather than markup.
            sbPrint.Append(@"<tr><td  colspan=""2"">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sbPrint.Append(@"<tr><td  colspan=""2"">仓库:" + WebUtility.HtmlEncode(master.branch_no) + "</td></tr>");
            sbPrint.Append(@"<tr><td  colspan=""2"">抄单人:" + WebUtility.HtmlEncode(master.check_name) + "</td></tr>");
            sbPrint.Append(@"<tr><td  colspan=""2"">制单人：" + WebUtility.HtmlEncode(master.oper_name) + @"</td></tr>");
            sbPrint.Append(@"<tr><td  colspan=""2"">制单日期:" + (!master.oper_date.HasValue ? "" : master.oper_date.ToString()) + "</td></tr>");
            sbPrint.Append(@"<tr><td  colspan=""2"">预盘状态：" + this.GetSheetPosPrintStatus(master.order_status) + "</td></tr>");
            sbPrint.Append(@"<tr><td  colspan=""2"" style=""white-space: nowrap;overflow:hidden"">---------------------------------------------</td></tr>");
            sbPrint.Append(@"<tr><td  colspan=""2"">");
            sbPrint.Append(@"<table border=""0""  style=""width:100%;font-size:" + printDto.fontSize + @";"" cellpadding=""0"" cellspacing=""0"">");
            sbPrint.Append(@"<tr><td style=""width:70%"">货号/品名</td><td  style=""width:30%"" align=""right"">初盘数量</td></tr>");
            foreach (var item in details)
            {
                // Each detail takes two rows: code/name on the first, and the first-count quantity
                // right-aligned beneath.
                sbPrint.AppendFormat(@"<tr><td colspan=""2"">{0}/{1}</td></tr>", WebUtility.HtmlEncode(item.item_no.Trim()), WebUtility.HtmlEncode(item.item_name.Trim()));
                // A null c_qty converts to 0; the value is rounded to two decimals, so 3.456
                // prints as 3.46.
                sbPrint.AppendFormat(@"<tr><td colspan=""2"" align=""right"">{0}</td></tr>", Math.Round(Convert.ToDecimal(item.c_qty), 2).ToString().Trim());
            }
            sbPrint.Append(@"</table>");
            sbPrint.Append(@"</td></tr>");
            sbPrint.Append(@"<tr><td  colspan=""2"" style=""white-space: nowrap;overflow:hidden"">---------------------------------------------</td></tr>");
            sbPrint.Append(@"<tr><td  colspan=""2"">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sbPrint.Append("</table>");
            // The HTML is stored on printDto rather than returned, so callers read
            // printDto.content afterwards.
            printDto.content = sbPrint.ToString();
        }
    }
}
