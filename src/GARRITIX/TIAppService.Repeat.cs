/*
 * Fills in the "TI" sheet specifics for the generic BaseBusinessAppService. It maps TIMasterDTO
 * and TIDetailDTO data onto t_im_sheet_master and t_im_sheet_detail entities for the new, update
 * and approve paths, then copies generated or stamped values back into the DTO. Item lookups reuse
 * one shared filter list, and prices come from scheme-price and base-price queries keyed by branch
 * numbers read from the query dictionary. Candidate items pass stock, bundle and sale-flag checks
 * before they become item or detail DTOs. It also sums detail rows into a footer line and renders
 * a POS receipt as HTML.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class TIAppService : BaseBusinessAppService<TIMasterDTO, TIDetailDTO, TIOrderDTO, TIItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Casts the base SheetValidator on every access; the cast throws InvalidCastException if
        /// the base holds a validator that does not implement ITIValidator.
        /// </summary>
        protected virtual ITIValidator Validator
        {
            get
            {
                return (ITIValidator)SheetValidator;
            }
        }

        /// <summary>
        /// Settings service read on every access of TransApprArea, TransApprHQ and GarritixInOut;
        /// nothing is cached.
        /// </summary>
        private IDOSetting _doSetSrv;
        /// <summary>
        /// Numbering service that CreateNewMaster uses to issue the sheet number of a new sheet.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Hands a new TIValidator to the base constructor, which is the object the Validator cast
        /// later reads back, then builds the two services this class uses.
        /// </summary>
        public TIAppService()
            : base(new TIValidator())
        {
            this._doSetSrv = new DOSetting();
            this._sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Builds the entity for a brand-new sheet; a null dto yields null rather than an
        /// exception. The status fields are fixed here rather than taken from the DTO: the sheet
        /// starts not approved with order status Not, db_no "+" and trans_no "TI".
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(TIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            var master = new t_im_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            // The sheet number is issued by the numbering service for type "TI" and the caller's
            // branchNo, so any sheet_no on the DTO is ignored. branch_flag records that same
            // branch.
            master.sheet_no = _sheetNoSrv.GetSheetNo("TI", branchNo);
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = "+";
            master.trans_no = "TI";

            return master;
        }

        /// <summary>
        /// Builds the entity for saving an edit. sheet_no identifies the row, and approve_flag and
        /// order_status are reset, so an edited sheet is unapproved again. A null dto throws
        /// NullReferenceException on the first dereference.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TIMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;

            return master;
        }

        /// <summary>
        /// Copies values that exist only after saving, chiefly the issued sheet number and
        /// time_stamp, back onto mstDTO, together with the operator's id and name.
        /// </summary>
        protected override void DealNewReturnMasterDTO(TIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;

            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an edit only the modifier's name and the entity's time_stamp are refreshed; other
        /// DTO fields keep what the client sent.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(TIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Maps one detail DTO to an entity under the given sheetNo, which takes the place of any
        /// sheet number on the DTO; order_qty is always stored as 0.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TIDetailDTO dto)
        {
            var det = new t_im_sheet_detail();
            det.flow_id = dto.flow_id;
            det.row_id = dto.row_id;
            det.item_no = dto.item_no;
            det.large_qty = dto.large_qty;
            det.sale_price = dto.sale_price;
            det.memo = dto.memo;
            det.real_qty = dto.real_qty;
            det.order_qty = 0;
            det.sheet_no = sheetNo;
            det.item_barcode = dto.item_barcode;
            det.produce_date = dto.produce_date;
            det.sub_amt = dto.sub_amt;
            det.tax = dto.tax;
            det.valid_date = dto.valid_date;
            // The DTO's price is stored in valid_price, while sale_price is copied straight
            // across.
            det.valid_price = dto.price;

            return det;
        }

        /// <summary>
        /// Builds the approval entity: confirm_man is the approving operator, work_date is the
        /// current local server time and approve_flag becomes Approved. A null dto yields null.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            var master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        /// <summary>
        /// Mirrors the approval stamp onto the DTO; isApproved is set to true without reading the
        /// entity's approve_flag.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(TIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Returns a fresh master whose voucher_no refers back to this sheet's number; every other
        /// field keeps its default.
        /// </summary>
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            var di = new t_im_sheet_master()
            {
                voucher_no = master.sheet_no,
            };
            return di;
        }

        /// <summary>
        /// Returns a new empty DTO whatever master is passed.
        /// </summary>
        protected override TIMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new TIMasterDTO();
        }

        /// <summary>
        /// A missing key, or a key mapped to null, gives "" because Convert.ToString of a null
        /// object returns an empty string. branchNo goes in the first branch position of
        /// GetSchemePrice and dBranchNo in the second. Only the first entry of each price list is
        /// used, and an empty list leaves the existing price unchanged.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var curBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            var tyoe = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");

            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { obj.item_no }, curBranchNo, tyoe, loginBranchNo);

            // The sale price is looked up at the login branch with the fixed argument "2", not at
            // either branch from the query dictionary.
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");

            if (priceLst.Any())
                obj.price = priceLst.First().price;
            if (salePriceLst.Any())
                obj.sale_price = salePriceLst.First().price;
        }

        /// <summary>
        /// Fills two stock figures for one item: stock_qty at branchNo and other_stock at
        /// fromBranchNo. Each branch number is "" when its key is absent.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            var fromBranchNo = Convert.ToString(queryParams.ContainsKey("fromBranchNo") ? queryParams["fromBranchNo"] : "");

            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }

        /// <summary>
        /// 返回指定门店价
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // queryParams must contain "loginBranchNo": a missing key throws KeyNotFoundException,
            // and a non-string value throws InvalidCastException. The arguments are reordered for
            // the base overload, with the item list first.
            var loginBranchNo = (string)queryParams["loginBranchNo"];
            return base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
        }

        /// <summary>
        /// Always returns exactly one row, labelled "合计" (total). Null quantities and amounts count
        /// as 0, so rows with real_qty 3, null and 2.5 give a real_qty of 5.5.
        /// </summary>
        public override List<TIDetailDTO> GetFooterDTO(List<TIDetailDTO> details)
        {
            var lst = new List<TIDetailDTO>();
            if (details != null && details.Count > 0)
            {
                var total_large_qty = 0m;
                var total_real_qty = 0m;
                var total_sub_amt = 0m;
                var total_sale_total = 0m;
                var total_tax_amt = 0m;

                foreach (var t in details)
                {
                    total_large_qty += t.large_qty.GetValueOrDefault(0);
                    total_real_qty += t.real_qty.GetValueOrDefault(0);
                    total_sub_amt += t.sub_amt.GetValueOrDefault(0);
                    total_sale_total += t.sale_total.GetValueOrDefault(0);
                    total_tax_amt += t.tax_amt.GetValueOrDefault(0);
                }

                var addLine = new TIDetailDTO()
                {
                    item_no = "合计",
                    large_qty = total_large_qty,
                    real_qty = total_real_qty,
                    sub_amt = total_sub_amt,
                    sale_total = total_sale_total,
                    tax_amt = total_tax_amt
                };

                lst.Add(addLine);
            }
            // Reached only when details is null or empty; the footer then carries just the label
            // and leaves every figure null.
            if (lst.Count == 0)
            {
                var addLine = new TIDetailDTO()
                {
                    item_no = "合计"
                };

                lst.Add(addLine);
            }
            return lst;
        }

        /// <summary>
        /// Entered item numbers, scans, the select window and imports all return the same shared
        /// filter list, so a change to that list affects all four.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// dBranchNo is the first branch argument and branchNo the second, with curBranchNo as the
        /// login branch; the sale price comes from stockNo. The prices found land on scheme_price
        /// and sale_price, which Convert2ItemDTO and Convert2TDetailDTO later copy to price and
        /// sale_price.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var curBranchNoFromQuery = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");
            var type = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");

            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { item.item_no }, curBranchNoFromQuery, type, curBranchNo);

            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

            if (priceLst.Any())
                item.scheme_price = priceLst.First().price;
            if (salePriceLst.Any())
                item.sale_price = salePriceLst.First().price;
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fetches both price lists once for all the items, then matches entries by item_no. Every
        /// item must have an entry in both lists, because First throws InvalidOperationException
        /// when no entry matches.
        /// </summary>
        public override void CompletePriceInfo(List<TIDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var item_no_s = items.Select(p => p.item_no).ToList();
            var curBranchNoFromQuery = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");
            var type = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");

            List<PriceDTO> priceLst = GetSchemePrice(item_no_s, curBranchNoFromQuery, type, curBranchNo);

            List<PriceDTO> salePriceLst = getItemPriceBase(item_no_s, stockNo, "2");

            items.ForEach(p =>
            {
                string id = p.item_no;
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Renders the receipt as an HTML table and stores it in printDto.content. sheet_no,
        /// branch_name, d_branch_name and every item_no and item_name are trimmed, so each must be
        /// non-null; memo, confirm_manName and oper_name are only HTML-encoded.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, TIMasterDTO master, List<TIDetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"<table border=""0""  class=""posprint""   style=""width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + @";"" cellpadding=""0"" cellspacing=""0"">");
            sb.Append(@"<tr style=""height:" + printDto.titleHeight + @";""><td align=""center""  colspan=""2"">" + printDto.title + "</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"" style=""white-space: nowrap;overflow:hidden"">---------------------------------------------</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"">发放:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"">领用:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"" style=""white-space: nowrap;overflow:hidden"">---------------------------------------------</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"">");
            sb.Append(@"<table border=""0""  style=""width:97%;font-size:" + printDto.fontSize + @";"" cellpadding=""0"" cellspacing=""0"">");
            sb.Append(@"<tr><td style=""width:70%"">货号/品名</td><td  style=""width:30%"" align=""right"">数量</td></tr>");

            // Each quantity is rounded to two decimals before it is added, so the total matches
            // the printed lines: 1.004 and 2.126 print as 1.00 and 2.13 and total 3.13. A null
            // real_qty converts to 0.
            decimal totalNum = 0;
            foreach (var item in details)
            {
                sb.Append(@"<tr><td colspan=""2"">" + WebUtility.HtmlEncode(item.item_no.Trim()) + @"/</td></tr>");
                sb.Append(@"<tr><td>" + WebUtility.HtmlEncode(item.item_name.Trim()) + @"</td><td align=""right"">" + Math.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim() + @"</td></tr>");
                totalNum = totalNum + Math.Round(Convert.ToDecimal(item.real_qty), 2);
            }

            sb.Append(@"</table>");
            sb.Append(@"</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"" style=""white-space: nowrap;overflow:hidden"">---------------------------------------------</td></tr>");
            sb.Append(@"<tr><td>合计:</td><td align=""right"">" + totalNum.ToString() + @"&nbsp;</td></tr>");
            sb.Append(@"<tr><td  colspan=""2"">备注：" + WebUtility.HtmlEncode(master.memo) + @"</td></tr>");
            sb.Append(@"<tr style=""height:50px""><td  colspan=""2"">取货人签名：</td></tr>");
            sb.Append(@"<tr style=""height:50px""><td  colspan=""2"">收货人签名：</td></tr>");
            sb.Append(@"</table>");
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// Each of the three flags calls the settings service on every read.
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
        /// Returns how many items survive and fills validItems; msg is written only on failure. A
        /// single match gets a specific reason. Several matches are filtered silently, keeping
        /// those whose sale_flag is not "2" and whose item_stock or combine_sta is "1". For
        /// example, three matches where one has sale_flag "2" return 2.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            var item_s = items != null ? items : new List<InnerItemInfo>();

            if (item_s.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (item_s.Count == 1)
            {
                var item = item_s.First();
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }
                else if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            validItems = item_s.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Narrower than the ValidateItems filter: besides having a sale_flag other than "2", an
        /// item must have item_stock "1".
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var validItems = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        /// <summary>
        /// The rules are checked in order, and the first failure sets msg. An item with status "1",
        /// item_stock "0", combine_sta "1" and sale_flag "3" passes the stock rule and fails on the
        /// stopped-purchase rule.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            else if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The purchase spec and tax become spec and tax, scheme_price becomes price and avg_cost
        /// becomes cost_price; the other fields copy across by name.
        /// </summary>
        protected override TIItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var itemDto = new TIItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                stock_qty = item.stock_qty
            };
            return itemDto;
        }

        /// <summary>
        /// Starts a new detail line with every quantity and amount at 0 and an empty memo, so the
        /// line holds prices but no entered quantity yet.
        /// </summary>
        protected override TIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new TIDetailDTO()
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
                memo = ""
            };
        }

        /// <summary>
        /// Asks CommonAppService for branches using fixed filter arguments and returns the first
        /// one, or an empty BranchDTO when none match; the total count is discarded.
        /// </summary>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType
            , bool isArea, string areaNo, string currentOperId)
        {
            var cs = new CommonAppService();
            int count;
            var branchSource = cs.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty
                , "6", "8", string.Empty, null, null, out count, currentOperId);

            if (branchSource.Count > 0)
                return branchSource[0];
            return new BranchDTO();
        }
    }
}
