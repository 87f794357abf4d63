/*
 * Turns transfer-sheet DTOs into t_im_sheet_master rows and fills the DTOs back after a save, on
 * top of a generic sheet service. The Create*Master methods build a master for a new, updated or
 * approved sheet, and the matching Deal*ReturnMasterDTO methods copy generated values such as the
 * sheet number, time stamp and approval data back onto the DTO. A voucher_no beginning with "MD"
 * sets md_flag to "1" at creation and at approval, and at approval it also sets order_status to
 * OK. Item lookup uses shared where-expressions, checks of status, stock and sale flags, price
 * fill-in from scheme and sale prices, and conversion into item and detail DTOs. The class also
 * builds a footer totals row, export file names and an HTML receipt for POS printing, plus a quick
 * DI path that saves a sheet and its details and then marks it approved in a second save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System.Data;
using System.Net;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 调拨业务服务
    /// </summary>
    public partial class MDAppService : BaseBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Casts the inherited SheetValidator to the transfer-specific interface; if the base
        /// supplies a validator of another type, the cast throws InvalidCastException when this
        /// property is read.
        /// </summary>
        protected virtual IMDValidator Validator { get { return (IMDValidator)this.SheetValidator; } }
        #region 审核/修改/新建时需要的操作
        /// <summary>
        /// 新建一个调拨单
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_im_sheet_master CreateNewMaster(MDMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master rather than an exception, so callers must handle a
            // null result.
            if (dto == null) return null;
            t_im_sheet_master master = new t_im_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            // 是否为请调单审核过来
            if (!string.IsNullOrEmpty(dto.voucher_no) && dto.voucher_no.StartsWith("MD"))
            {
                master.md_flag = "1";
            }
            // The sheet number is drawn from the sheet-number service with the "MD" prefix and the
            // caller's branch, not the DTO's branch_no, and branch_flag records that same calling
            // branch.
            master.sheet_no = _sheetNoSrv.GetSheetNo("MD", branchNo);//单号 生成名称
            master.branch_flag = branchNo;
            // A new sheet always starts unapproved with no order status; approval later happens
            // through CreateApproveMaster.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            // db_no and trans_no are fixed constants, so every sheet made here carries the same
            // values whatever the DTO holds.
            master.db_no = "-"; // 调拨单固定为“-”
            master.trans_no = "MD";
            return master;
        }
        /// <summary>
        /// 更新一个调拨单
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_im_sheet_master CreateUpdateMaster(MDMasterDTO dto, string operId, string branchNo)
        {
            // Unlike CreateNewMaster there is no null check, so a null DTO throws here; only the
            // key, branches, voucher, memo, supplier, order man and time stamp are copied, and
            // oper_date, oper_id and the sheet number are not regenerated.
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            // Saving an edit resets the sheet to unapproved with no order status, whatever state
            // the DTO claims.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            return master;
        }
        /// <summary>
        /// 完成新的业务单Dto的处理
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(MDMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies values produced during creation, such as the generated sheet number and the
            // time stamp, back so the caller sees what was stored.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// 完成更新后业务单Dto的处理
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(MDMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After an update only the modifier name and the new time stamp go back to the caller;
            // other DTO fields stay as the client sent them.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// 调拨单审核
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_im_sheet_master CreateApproveMaster(MDMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_im_sheet_master master = new t_im_sheet_master();
            // The approval master carries the sheet key, branches and voucher plus the approval
            // fields; fields it does not set stay at their defaults.
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;//关联单号
            // The approval writes order_status, so a sheet of no request stays open.
            master.order_status = OrderStatus.Not;
            // 是否为请调单审核过来
            if (!string.IsNullOrEmpty(dto.voucher_no) && dto.voucher_no.StartsWith("MD"))
            {
                master.md_flag = "1";
                master.order_status = OrderStatus.OK;
            }
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            // work_date takes the server's local clock at the moment the master is built, not a
            // value from the DTO.
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }
        /// <summary>
        /// 完成对审核调拨单后返回的Dto的处理
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(MDMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Fills the approval date, approver id and name and the fresh time stamp, and sets
            // isApproved so the caller can show the sheet as approved without reloading it.
            mstDTO.work_date = master.work_date;  //审核日期
            mstDTO.confirm_man = operId;     //审核人
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        protected void RefreshDIDetailPrice(t_im_sheet_master master, List<t_im_sheet_detail> details)
        {
            // Distinct item numbers are sent in one price query for the destination branch
            // (d_branch_no), so an item repeated across lines is looked up once.
            var itemNos = details.Select(p => p.item_no).Distinct().ToList();
            var salePrice = getItemPriceBase(itemNos, master.d_branch_no, "2");
            // When the query returns nothing, every detail keeps its current sale_price; otherwise
            // each line takes the first price whose item_no matches its own.
            if (salePrice.Any())
            {
                details.ForEach(p =>
                {
                    p.sale_price = salePrice.Where(s => s.item_no == p.item_no).First().price;
                });
            }
        }
        private t_im_sheet_master CreateQuickApproveDIMaster(t_im_sheet_master master, string operId)
        {
            // Builds a separate master that carries only the DI sheet's key, branches, order man
            // and time stamp plus the approval fields, so the following property update writes
            // approval data onto the row just saved.
            t_im_sheet_master dibm = new t_im_sheet_master();
            dibm.sheet_no = master.sheet_no;
            dibm.branch_no = master.branch_no;
            dibm.d_branch_no = master.d_branch_no;
            dibm.order_man = master.order_man;
            dibm.time_stamp = master.time_stamp;
            dibm.confirm_man = operId;
            dibm.work_date = DateTime.Now;
            dibm.approve_flag = ApproveFlag.Approved;
            return dibm;
        }
        private void DealQuickDI(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, ref string error)
        {
            var sheetNo = master.sheet_no.Trim();     //调拨单号
            #region 生成总部DI
            //生成款机DI主表
            t_im_sheet_master dimaster = CreateQuickDIMaster(master, operId);
            //生成款机DI明细表
            List<t_im_sheet_detail> didetails = CreateQuickDIDetail(dimaster, details);
            // The DI header amount is the sum of sub_amt over the generated detail lines.
            dimaster.sheet_amt = didetails.Sum(s => s.sub_amt);
            this.Repository.Add(dimaster);
            this.Repository.Add(didetails);
            // The first Save stores the DI header and details before approval, so the approval
            // update in the second Save targets a row that already exists.
            this.Repository.Save();
            t_im_sheet_master diApprove = CreateQuickApproveDIMaster(dimaster, operId);
            var diApproveProps = GetDIMasterApproveProperties();
            // UpdateProperties receives the property list from GetDIMasterApproveProperties,
            // limiting the update to those columns of diApprove.
            this.Repository.UpdateProperties(diApprove, diApproveProps);
            this.Repository.Save();
            // The message is appended to error: an empty error starts a new sentence, while an
            // existing one gets a joining comma prefix so both messages read as one.
            if (string.IsNullOrEmpty(error))
                error += "机构[" + dimaster.d_branch_no + "]已进行快速审核收货处理,单号为[" + dimaster.sheet_no + "]！";
            else
                error += ",且机构[" + dimaster.d_branch_no + "]已进行快速审核收货处理,单号为[" + dimaster.sheet_no + "]！";
            #endregion
        }
        #endregion

        #region "abstract override"
        /// <summary>
        /// 由单据主表生成对应业DTOMaster
        /// </summary>
        /// <param name="master">单据主表</param>
        /// <returns>业DTOMaster</returns>
        protected override MDMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            // Returns a new, empty DTO; no field of the passed master is copied into it.
            return new MDMasterDTO();
        }

        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // Example: if the base name is "X.xls", the result is "调拨差异X.xls"; the prefix is added
            // in front of whatever the base returns.
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "调拨差异" + fileName;
            return fileName;
        }
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "调拨差异" + fileName;
            return fileName;
        }
        
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Missing keys fall back to an empty string instead of throwing; Convert.ToString
            // turns a null value into an empty string as well.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            // The scheme price is looked up with dBranchNo in the second position and branchNo in
            // the third, and the sale price is read for the login branch using price flag "2".
            var schemePrice = GetSchemePrice(new List<string> { obj.item_no }, dBranchNo, branchNo, loginBranchNo);
            var salePrice = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            // Each price is written only when a result exists, so an item without a price keeps
            // its current scheme_price or sale_price; with several results the first one wins.
            if (schemePrice.Any())
            {
                obj.scheme_price = schemePrice.First().price;
            }
            if (salePrice.Any())
            {
                obj.sale_price = salePrice.First().price;
            }
        }
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            // stock_qty is the stock of branchNo and other_stock that of fromBranchNo; either key
            // missing means an empty branch number is passed to the stock query.
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = this.getBranchStockQty(obj.item_no, fromBranchNo);
        }
        #region newSearchbox
        /// <summary>
        /// 根据传来的值创建机构选择框的条件
        /// </summary>
        /// <param name="isArea">是否只选择区域</param>
        /// <param name="areaNo">选择的区域编码</param>
        /// <param name="queryParams">其他条件参数(具体业务未定义)</param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_area, bool>>> listExpr = new List<Expression<Func<t_bd_branch_area, bool>>>();
            // The "type" value goes through dynamic dispatch at run time, so the stored object
            // must offer a generic ToObject method; a missing key gives an empty type.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Only type "0" adds the base branch-area conditions; any other type, including a
            // missing one, returns an empty list.
            if ("0".Equals(type))
            {
                listExpr.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return listExpr;
        }
        #endregion

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The dictionary indexer throws KeyNotFoundException when "loginBranchNo" is absent,
            // and the cast needs the value to be a string or null.
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            var results = this.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return results;
        }

        /// <summary>
        /// Builds the single footer row labelled "合计".
        /// </summary>
        public override List<MDDetailDTO> GetFooterDTO(List<MDDetailDTO> details)
        {
            List<MDDetailDTO> footDTOs = new List<MDDetailDTO>();
            // Null quantities and amounts count as zero. Example: two lines with real_qty 3 and
            // null give a footer real_qty of 3.
            if (details != null && details.Count > 0)
            {
                decimal largeQty = 0;
                decimal realQty = 0;
                decimal subAmt = 0;
                decimal saleTotal = 0;
                decimal taxAmt = 0;
                foreach (var det in details)
                {
                    largeQty += det.large_qty.GetValueOrDefault(0);
                    realQty += det.real_qty.GetValueOrDefault(0);
                    subAmt += det.sub_amt.GetValueOrDefault(0);
                    saleTotal += det.sale_total.GetValueOrDefault(0);
                    taxAmt += det.tax_amt.GetValueOrDefault(0);
                }
                var dto = new MDDetailDTO();
                dto.item_no = "合计";
                dto.large_qty = largeQty;
                dto.real_qty = realQty;
                dto.sub_amt = subAmt;
                dto.sale_total = saleTotal;
                dto.tax_amt = taxAmt;
                footDTOs.Add(dto);
            }
            // A null or empty detail list still gets one footer row with only the label and no
            // totals, so the grid always has a footer line.
            if (footDTOs.Count == 0)
            {
                var dto = new MDDetailDTO();
                dto.item_no = "合计";
                footDTOs.Add(dto);
            }
            return footDTOs;
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item-enter, scan and select lookups all return CreateBaseWhereExpr, so the three
            // entry paths filter items the same way.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Missing dBranchNo or branchNo becomes an empty string, as in
            // UpdatePriceInfoForReferenceInfo.
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // The scheme price is queried with branchNo second and dBranchNo third, and the sale
            // price comes from the stock branch passed as stockNo with price flag "2".
            var schemePrice = this.GetSchemePrice(new List<string> { item.item_no }, branchNo, dBranchNo, curBranchNo);
            var priceFlag = "2";
            var salePrice = getItemPriceBase(new List<string> { item.item_no }, stockNo, priceFlag);
            // A price is written only when its query returns a row; otherwise item.price and
            // item.sale_price keep their values.
            if (schemePrice.Any())
            {
                item.price = schemePrice.First().price;
            }
            if (salePrice.Any())
            {
                item.sale_price = salePrice.First().price;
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
        public override void CreatePosPrintContent(EVMETOR.ESHOP5.Application.Core.PosPrintDTO printDto, MDMasterDTO master, List<MDDetailDTO> details)
        {
            // Builds an HTML table for the POS receipt and stores it in printDto.content; sheet,
            // branch, person, item and memo text is HTML-encoded, while the width, font size,
            // title height and title from printDto are inserted as given.
            StringBuilder sb = new StringBuilder();

            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调入:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // work_date is printed with the default ToString format of the current culture, or
            // left blank when it has no value.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date.HasValue? master.work_date.ToString():"") + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal totalNum = 0;
            // Each detail fills two rows: the item number with a trailing slash, then the name
            // with the quantity right-aligned.
            foreach (var d in details)
            {
                sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");
                // Convert.ToDecimal gives 0 for a null real_qty, and Math.Round uses banker's
                // rounding to two places. Example: 2.345 prints as 2.34.
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                // The total adds the rounded values, so it matches the printed lines. Example:
                // 1.234 and 2.345 print as 1.23 and 2.34 and total 3.57.
                totalNum = totalNum + Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + totalNum.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            // Two 50px rows are left blank for the pickup and receiver signatures.
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }
        #endregion

        #region 系统参数相关
        private IMDSetting _mdSetSrv;
        /// <summary>
        /// Supplies the sheet number that CreateNewMaster assigns to each new sheet.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        #endregion
        /// <summary>
        /// Returns the number of usable items and fills validItems, or returns 0 with msg set; a
        /// null list is treated as empty.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> itemList = items ?? new List<InnerItemInfo>();
            if (itemList.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // The detailed per-item checks run only when exactly one item matches; with several
            // matches only the filter below applies and no per-item message is produced.
            if (itemList.Count == 1)
            {
                var item = itemList.First();
                // The checks run in a fixed order and the first failure sets msg. Example: an item
                // with status "1", item_stock "0" and combine_sta "0" fails the stock check, so
                // the sale_flag check never runs.
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许直调出库！", itemNo);
                    return 0;
                }
                if (item.item_stock != "1" && item.combine_sta != "1")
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
            // Keeps items whose sale_flag is not "2" and whose item_stock is "1". Example: three
            // matches with item_stock "1","0","1" and sale_flag "0","0","2" leave one item, so 1
            // is returned.
            validItems = itemList.Where(e => e.sale_flag != "2" && e.item_stock == "1").ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }
        protected override List<EVMETOR.ESHOP5.Application.Core.InnerItemInfo> GetValidItems(List<EVMETOR.ESHOP5.Application.Core.InnerItemInfo> items)
        {
            // Keeps items whose sale_flag is not "2" and whose item_stock is "1"; once item_stock
            // is "1" the bracketed test is always true, so combine_sta never changes the result.
            var validItems = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        protected override bool CheckItemIsValid(EVMETOR.ESHOP5.Application.Core.DistinctInnerItemInfo item, ref string msg)
        {
            // Checks status, then stock management or combine status, then sale_flag; the first
            // failure sets msg and returns false, and an item that passes all three returns true.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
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

        protected override MDItemDTO Convert2ItemDTO(EVMETOR.ESHOP5.Application.Core.DistinctInnerItemInfo item)
        {
            // Maps a looked-up item into the item DTO: spec and tax come from the purchase spec
            // and purchase tax, cost_price from avg_cost, and price and sale_price carry whatever
            // the price fill-in set.
            MDItemDTO itemDTO = new MDItemDTO()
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
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            return itemDTO;
        }
        protected override MDDetailDTO Convert2TDetailDTO(EVMETOR.ESHOP5.Application.Core.DistinctInnerItemInfo item)
        {
            // Builds a new detail line from the item with quantities and amounts at zero and an
            // empty memo, so the user enters the quantity; prices are copied from the item as they
            // stand.
            MDDetailDTO detailDTO = new MDDetailDTO()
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
                product_area= item.product_area,
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                place_no = item.place_no,
                place_name = item.place_name
            };
            return detailDTO;
        }
    }
}
