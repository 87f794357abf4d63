/*
 * Supplies the TY sheet specifics to BaseBusinessAppService. It turns TYMasterDTO data into
 * t_im_sheet_master records for create, update, approve and stop, and after a stop it writes the
 * stored master's values back into the DTO for display. For item lookup, the same filter applies
 * to entering, scanning, selecting and importing. Goods that are retired, or that are neither
 * stock-managed nor combined, are rejected, and the rest become detail rows with zero quantities.
 * Prices come from the scheme price and from getItemPriceBase with the code "2", using branch
 * numbers read from the query dictionary. The class also builds a footer totals row and an HTML
 * receipt for POS printing, and exposes switches read from _doSetSrv.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Linq.Expressions;
using System.Net;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class TYAppService : BaseBusinessAppService<TYMasterDTO, TYDetailDTO, TYOrderDTO, TYItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Source of sheet numbers; within this class only CreateNewMaster uses it.
        /// </summary>
        private ISheetNoService _sheetNoSrv;



        /// <summary>
        /// Returns null for a null dto; otherwise copies the editable header fields and adds the
        /// server-assigned ones below.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(TYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_im_sheet_master newMaster = new t_im_sheet_master
            {
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                d_branch_no = dto.d_branch_no,

                oper_date = dto.oper_date,
                oper_id = operId,
                time_stamp = dto.time_stamp,

                voucher_no = dto.voucher_no
            };

            // The sheet number is drawn with the prefix "TY" for the login branch passed in as
            // branchNo, not for dto.branch_no; the same login branch is stored in branch_flag.
            newMaster.sheet_no = _sheetNoSrv.GetSheetNo("TY", branchNo);
            newMaster.branch_flag = branchNo;
            // Every new sheet starts as not approved with order status Not; db_no and trans_no get
            // the fixed values "+" and "TY".
            newMaster.approve_flag = ApproveFlag.NotApproved;
            newMaster.order_status = OrderStatus.Not;
            newMaster.db_no = "+";
            newMaster.trans_no = "TY";

            return newMaster;
        }

        /// <summary>
        /// Copies the header fields for an edit and sets approve_flag and order_status back to
        /// their initial values. Saving an edit therefore leaves the sheet unapproved. oper_id and
        /// oper_date are not filled here.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TYMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master updateMaster = new t_im_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,

                memo = dto.memo,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
            };
            return updateMaster;
        }




        /// <summary>
        /// Builds the approval record: confirm_man is the acting operator, and work_date is the
        /// server's local clock at the moment of approval. These are the approver and approval time
        /// that the POS receipt prints.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_im_sheet_master newMaster = new t_im_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                supcust_no = dto.sup_no,

                order_man = dto.order_man,
                time_stamp = dto.time_stamp,

                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };

            return newMaster;
        }



        /// <summary>
        /// Returns null for a null dto; otherwise carries the identifying fields and time_stamp and
        /// sets order_status to "5".
        /// </summary>
        protected override t_im_sheet_master CreateStopMaster(TYMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_im_sheet_master newMaster = new t_im_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                order_status = "5"
            };

            return newMaster;
        }

        // 处理停用单据 界面呈现
        protected override void DealStopReturnMasterDTO(TYMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Marks the DTO as stopped and records the acting operator as its modifier.
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;

            // Copies time_stamp from the stopped master so the DTO holds the stamp now stored with
            // the record.
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Returns a TYMasterDTO with no fields copied from master.
        /// </summary>
        protected override TYMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new TYMasterDTO
            {
            };
        }

        /// <summary>
        /// Fills purchase and sale prices for one item in the reference view. A missing "branchNo"
        /// or "dBranchNo" key becomes an empty string rather than an error.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var curOperNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var outBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            List<PriceDTO> priceLst, salePriceLst;
            // Here "branchNo" is passed as the receiving branch and "dBranchNo" as the issuing
            // branch of the scheme price.
            priceLst = GetSchemePrice(new List<string>() { obj.item_no }, curOperNo, outBranchNo, loginBranchNo);

            // The sale price is read for the login branch. If either list is empty, the matching
            // field keeps its current value; if a list has several entries, only the first is
            // used.
            salePriceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");

            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }

            if (salePriceLst.Any())
            {
                obj.sale_price = salePriceLst.First().price;
            }
        }

        /// <summary>
        /// Fills stock at "branchNo" into stock_qty and stock at "fromBranchNo" into other_stock; a
        /// missing key passes an empty branch number.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";

            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }

        /// <summary>
        /// 获取方案价
        /// </summary>
        /// <param name="toBranchNo"></param>
        /// <param name="fromBranchNo"></param>
        /// <param name="queryParams"></param>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The dictionary must hold "loginBranchNo" as a string: a missing key throws
            // KeyNotFoundException and another type throws InvalidCastException. Note that the
            // argument order here differs from the base overload.
            var loginBranchNo = (string)queryParams["loginBranchNo"]; //登录的branchNo;
            var itemPrices = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return itemPrices;
        }

        /// <summary>
        /// Always returns exactly one row labelled as the total. Null quantities and amounts count
        /// as 0. For example, real_qty values 2, null and 3.5 give real_qty 5.5. A null or empty
        /// list yields a row with only the label set.
        /// </summary>
        public override List<TYDetailDTO> GetFooterDTO(List<TYDetailDTO> details)
        {
            List<TYDetailDTO> dtoLst = new List<TYDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal lqty, qty, amt, stotal, taxAmt;
                lqty = qty = amt = stotal = taxAmt = 0;

                foreach (var m in details)
                {
                    lqty += m.large_qty ?? 0;
                    qty+= m.real_qty ?? 0;
                    amt += m.sub_amt ?? 0;
                    stotal += m.sale_total ?? 0;
                    taxAmt += m.tax_amt ?? 0;
                }

                var detailDTO = new TYDetailDTO
                {
                    item_no = "合计",
                    large_qty = lqty,
                    real_qty = qty,
                    sub_amt = amt,
                    sale_total = stotal,
                    tax_amt = taxAmt,
                };
                dtoLst.Add(detailDTO);
            }
            if (dtoLst.Count == 0)
            {
                var detailDTO = new TYDetailDTO
                {
                    item_no = "合计",
                };
                dtoLst.Add(detailDTO);
            }
            return dtoLst;
        }

        /// <summary>
        /// Entering, scanning, selecting and importing items all use CreateBaseWhereExpr, so a
        /// change there affects all four.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {
            // In this overload "dBranchNo" is the receiving branch and "branchNo" the issuing
            // branch of the scheme price. The sale price is read for stockNo, not the login
            // branch.
            var curOperNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var outBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var priceLst = GetSchemePrice(new List<string>() { item.item_no }, curOperNo, outBranchNo, curBranchNo);
            var salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                // scheme_price set here is what Convert2TDetailDTO later copies into the detail's
                // price.
                item.scheme_price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Batch version for detail rows. It fetches each price list once for all item numbers,
        /// then matches each row by item_no. When a list holds duplicates for an item, the first
        /// entry wins.
        /// </summary>
        public override void CompletePriceInfo(List<TYDetailDTO> items, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {
            var itemNos = items.Select(p => p.item_no).ToList();
            var curOperNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var outBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
           
            var priceLst = GetSchemePrice(itemNos, curOperNo, outBranchNo, curBranchNo);

            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            // An item with no entry in a price list keeps its current value for that price.
            items.ForEach(p =>
            {
                var schemePrice = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (schemePrice != null) p.price = schemePrice.price;
                var salePrice = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePrice != null) p.sale_price = salePrice.price;
            });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        public override void CreatePosPrintContent(PosPrintDTO printDto, TYMasterDTO master, List<TYDetailDTO> details)
        {
            StringBuilder ContentSb = new StringBuilder();
            // Builds the receipt as one HTML table of two columns; each later row spans both
            // columns or splits into label and value.
            ContentSb.Append("<table border=\"0\"   class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");

            //添加title
            ContentSb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");

            ContentSb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            // sheet_no, branch_name and d_branch_name are trimmed before encoding, so they must be
            // non-null.
            ContentSb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            ContentSb.Append("<tr><td  colspan=\"2\">发放:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            ContentSb.Append("<tr><td  colspan=\"2\">领用:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");

            // A null approval time prints as empty text; otherwise it uses the default DateTime
            // string format of the server.
            ContentSb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date==null?"":master.work_date.ToString()) + "</td></tr>");
            ContentSb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");


            ContentSb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            //添加分割行
            ContentSb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            //添加详单明细
            ContentSb.Append("<tr><td  colspan=\"2\">");
            // Item lines sit in a nested table: the item number is on its own row, and the name
            // and quantity share the next row.
            ContentSb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            ContentSb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");

            //合计行各种数量以及金额定义
            decimal total = 0;
            // Each detail's item_no and item_name are trimmed, so they must be non-null.
            foreach (var Item in details)
            {
                ContentSb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(Item.item_no.Trim()) + "/</td></tr>");
                // Quantities print rounded to two decimals with .NET's default to-even rounding. A
                // null real_qty converts to 0.
                ContentSb.Append("<tr><td>" + WebUtility.HtmlEncode(Item.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(Item.real_qty), 2).ToString().Trim() + "</td></tr>");
                // The total adds the rounded values, so it matches the printed lines. For example,
                // 1.234 and 2.346 print as 1.23 and 2.35 and total 3.58.
                total += Math.Round(Convert.ToDecimal(Item.real_qty), 2);
            }

            ContentSb.Append("</table>");
            ContentSb.Append("</td></tr>");

            //添加分割行
            ContentSb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            //合计信息
            ContentSb.Append("<tr><td>合计:</td><td align=\"right\">" + total.ToString() + "&nbsp;</td></tr>");

            //增加备注打印
            ContentSb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            //增加签名行
            ContentSb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            // Blank rows of fixed height leave room for the picker's and the receiver's
            // signatures.
            ContentSb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            //end 增加签名行
            ContentSb.Append("</table>");
            // The finished HTML replaces printDto.content.
            printDto.content = ContentSb.ToString();
        }

        /// <summary>
        /// Each of these switches queries _doSetSrv on every read; none of the values is cached.
        /// </summary>
        public bool TransApprArea
        {
            get
            {
                return _doSetSrv.TransApprArea();
            }
        }

        public bool TransApprHQ
        {
            get
            {
                return _doSetSrv.TransApprHQ();
            }
        }

        public bool GarritixInOut
        {
            get
            {
                return _doSetSrv.GarritixInOut();
            }
        }

        /// <summary>
        /// Returns the number of usable items and fills validItems. When it returns 0, msg holds
        /// the reason, and msg stays unchanged when items are found.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> allInnerItems = items != null ? items : new List<InnerItemInfo>();

            // A null list is treated as empty and reported as a missing or invalid item.
            if (allInnerItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // A single match gets a specific reason for its rejection. Several matches are instead
            // filtered silently below.
            if (allInnerItems.Count == 1)
            {
                InnerItemInfo currItem = allInnerItems.First();

                // An item passes only when it is stock-managed (item_stock "1") or combined
                // (combine_sta "1").
                if (currItem.item_stock != "1" && currItem.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }

                // sale_flag "2" marks the item as retired, and it is refused outright.
                if (currItem.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }

            //筛选有效数据
            validItems = allInnerItems.
                Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }




        /// <summary>
        /// Builds a fresh detail line. spec and tax come from the purchase fields, price from
        /// scheme_price, and cost_price from avg_cost. All quantities and amounts start at 0 and
        /// memo starts empty.
        /// </summary>
        protected override TYDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new TYDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                product_area = item.product_area,
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
            };

        }

        /// <summary>
        /// Creates a new CommonAppService on each call. It returns the first branch from the query,
        /// or an empty BranchDTO when none match, so callers never receive null.
        /// </summary>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea,
            string areaNo, string currentOperId)
        {
            EVMETOR.ESHOP5.Application.Common.CommonAppService _commonSrv = new EVMETOR.ESHOP5.Application.Common.CommonAppService();

            int totalCount;
            // The total count from the query is read but not used.
            var ret = _commonSrv.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, String.Empty, "6", "8",
                String.Empty, null, null, out totalCount,
                currentOperId, "0", "0", "");
            if (ret.Count > 0)
            {
                return ret[0];
            }
            else
            {
                return new BranchDTO();
            }
        }
    }
}
