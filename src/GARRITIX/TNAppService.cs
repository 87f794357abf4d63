/*
 * Application service for sheets whose master row carries trans_no "TN", built on the generic
 * business service over t_im_sheet_master and t_im_sheet_detail. The base class runs the new, edit
 * and approve flows and calls back into these overrides, which build entities, name the columns
 * each save writes and copy generated values into the returned DTOs. Before approval,
 * zero-quantity rows are dropped and the sheet is saved again. Item lookups share one filter
 * (try_flag "1", not a bundle); further checks report rejected items, and Refresh methods
 * recompute large_qty, amounts, tax and avg_rate per row. Prices and stock come from base helpers
 * keyed by branch numbers in a query dictionary, and the class also lists approved sheet numbers,
 * renders an HTML POS receipt and reads four settings switches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class TNAppService : BaseBusinessAppService<TNMasterDTO, TNDetailDTO, TNOrderDTO,
        TNItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Settings service read by the four switch properties on every access.
        /// </summary>
        private IDOSetting _doSetSrv;
        /// <summary>
        /// Source of new sheet numbers for CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// The validator goes to the base class, which exposes it as SheetValidator; the helper
        /// services are created directly.
        /// </summary>
        public TNAppService()
            : base(new TNValidator())
        {
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Direct cast: throws InvalidCastException if the base validator does not implement
        /// ITNValidator.
        /// </summary>
        protected virtual ITNValidator Validator { get { return (ITNValidator)SheetValidator; } }

        /// <summary>
        /// A null DTO yields null. oper_id is the operId argument, and the sheet number is
        /// requested under the login branch branchNo, which is also stored in branch_flag. The
        /// approve flag and order status start at NotApproved and OrderStatus.Not, and db_no and
        /// trans_no get fixed markers.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(TNMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new t_im_sheet_master()
                  {
                      branch_no = dto.branch_no,
                      order_man = dto.order_man,
                      memo = dto.memo,
                      supcust_no = dto.sup_no,
                      d_branch_no = dto.d_branch_no,
                      oper_date = dto.oper_date,
                      oper_id = operId,
                      time_stamp = dto.time_stamp,
                      voucher_no = dto.voucher_no,
                      sheet_no = _sheetNoSrv.GetSheetNo("TN", branchNo),
                      branch_flag = branchNo,
                      approve_flag = ApproveFlag.NotApproved,
                      order_status = OrderStatus.Not,
                      db_no = "-",
                      trans_no = "TN"
                  };
            return master;
        }
        /// <summary>
        /// There is no null check, so a null DTO throws NullReferenceException. The existing sheet
        /// number and time stamp come from the DTO, and the approve flag is set back to
        /// NotApproved.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TNMasterDTO dto, string operId, string branchNo)
        {
            return new t_im_sheet_master()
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
                order_status = OrderStatus.Not
            };
        }
        /// <summary>
        /// Copies onto the returned DTO the sheet number, time stamp, amount and print count held
        /// on the saved entity, plus the operator's id and name.
        /// </summary>
        protected override void DealNewReturnMasterDTO(TNMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// Only the modifier's name and the entity's time stamp flow back after an edit.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(TNMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// order_qty is forced to 0, and the scheme price dto.price is stored as valid_price beside
        /// the retail sale_price.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TNDetailDTO dto)
        {
            var d = new t_im_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                sale_price = dto.sale_price,
                memo = dto.memo,
                real_qty = dto.real_qty,
                order_qty = 0,
                sheet_no = sheetNo,
                item_barcode = dto.item_barcode,
                produce_date = dto.produce_date,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_date = dto.valid_date,
                valid_price = dto.price,
            };
            return d;

        }

        /// <summary>
        /// Property selectors handed to the base class for the master columns of an update save;
        /// fields set in CreateUpdateMaster take effect through this list.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_im_sheet_master, object>>>
            {
                e => e.branch_no,
                e => e.memo,
                e => e.order_man,
                e => e.sheet_amt,
                e => e.supcust_no,
                e => e.pay_date,
                e => e.work_date,
                e => e.sheet_amt,
                e => e.voucher_no,
                e => e.sale_way,
            };
        }
        /// <summary>
        /// Detail columns named for the update save, as property selectors.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_im_sheet_detail, object>>>()
            {
                e => e.item_no,
                e => e.large_qty,
                e => e.memo,
                e => e.order_qty,
                e => e.orgi_price,
                e => e.produce_date,
                e => e.real_qty,
                e => e.sale_price,
                e => e.sheet_no,
                e => e.sub_amt,
                e => e.valid_date,
                e => e.tax,
                e => e.valid_price,
                e => e.item_barcode,
            };
        }

        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails,
            List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        #region "审核"
        /// <summary>
        /// 根据审核主表信息创建主表实体。
        /// </summary>
        /// <param name="dto">主表基本信息（一般情况下为界面传入）</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">操作员所属门店</param>
        /// <returns></returns>
        protected override t_im_sheet_master CreateApproveMaster(TNMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields null. confirm_man is the approving operator, work_date is the
            // server's local time at this call, and approve_flag becomes Approved.
            if (dto == null) return null;
            var master = new t_im_sheet_master()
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
            return master;
        }
        protected override void DealApproveReturnMasterDTO(TNMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date is copied from the entity rather than read from the clock again, so it
            // matches the value stamped in CreateApproveMaster when that entity is passed in.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        /// <summary>
        /// 审核中，要更新的主表属性，随单据而定
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Only the approval flag, approver and approval time are named for the approval
            // update.
            return new List<Expression<Func<t_im_sheet_master, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date,
            };
        }
        /// <summary>
        /// 独立于审核的保存，把修改数量大于0的部分另外保存
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)

        {
            // Drops detail rows whose real_qty is exactly 0 (a null quantity does not match and
            // stays), removing them from the caller's own list. If no row remains, approval stops
            // with an error. Otherwise the trimmed sheet is validated and saved through
            // SaveUpdate, with the removed rows passed as a separate list, before the base
            // pre-approval step runs. For example, quantities 5, 0 and 2 leave two rows, while all
            // zeros fail.
            try
            {
                var updateDetails = details.Where(x => x.real_qty == 0).ToList();
                if (updateDetails != null && updateDetails.Count > 0)
                {
                    foreach (var d in updateDetails)
                    {
                        details.Remove(d);
                    }

                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }


                    // Short-circuit evaluation: SaveUpdate runs only after validation succeeds,
                    // and either failure returns false with err set by that call.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, updateDetails, ref err)
                        || !SaveUpdate(master, details,null,updateDetails,null, operId, branchNo, ref err))
                        return false;
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception during the trim, validation or save becomes the error text and a
                // false result instead of propagating.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            var quickDI = new t_im_sheet_master()
            {
                voucher_no = master.sheet_no,
            };

            return quickDI;
        }

        protected override TNMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new TNMasterDTO();
        }

        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Loads every detail row of the sheet by exact sheet_no, with no ordering given, and
            // runs the query at once through ToList.
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// Prefixes the base export name with the label 正品转使用品; for example, X becomes 正品转使用品X. The
        /// item-number export below does the same.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var result = base.GenerateItemDetailsExportFileName(sheetNo);
            result = "正品转使用品" + result;
            return result;
        }

        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            var result = base.GenerateItemNoExportFileName(sheetNo);
            result = "正品转使用品" + result;
            return result;
        }



        /// <summary>
        /// The branch numbers come from the optional branchNo and dBranchNo keys, and an absent key
        /// gives an empty string. The scheme price is looked up with branchNo then dBranchNo, and
        /// the retail price for loginBranchNo with type "2". Only the first result of each is used,
        /// and an empty result leaves the field unchanged.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo,Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { obj.item_no }, branchNo, dBranchNo, loginBranchNo);
            List<PriceDTO> salePriceList = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");

            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }

            if (salePriceList.Any())
            {
                obj.sale_price = salePriceList.First().price;
            }
        }
        /// <summary>
        /// stock_qty is read for the branchNo entry and other_stock for the fromBranchNo entry. An
        /// absent key is passed on as an empty branch number.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }

        /// <summary>
        /// The loginBranchNo key must exist and hold a string, or the indexer or cast throws. The
        /// inner call has the list first, so it resolves to the base four-argument overload rather
        /// than to this method.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo,string fromBranchNo, Dictionary<string, object> queryParams,List<string> itemNos)
        {
            string firstcolBranchNo = (string)(queryParams["loginBranchNo"]);
            var result = GetSchemePrice(itemNos, toBranchNo,fromBranchNo, firstcolBranchNo);
            return result;
        }
		/// <summary>
		/// Returns exactly one row labelled 合计. With details present, it holds the sums of
		/// large_qty, real_qty, sub_amt, sale_total and tax_amt, counting nulls as 0; for example,
		/// sub_amt 10, null and 5.5 give 15.5.
		/// </summary>
		public override List<TNDetailDTO> GetFooterDTO(List<TNDetailDTO> details)
		{
            var result = new List<TNDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sheetLargeAmt = 0, sheetRealAmt = 0, sheetAmt = 0, sheet_adj_amt = 0, sheetTaxAmt = 0;
                foreach(var d in details)
                {
                    sheetLargeAmt += (d.large_qty??0);
                    sheetRealAmt += (d.real_qty ?? 0);
                    sheetAmt += (d.sub_amt ?? 0);
                    sheet_adj_amt += (d.sale_total ?? 0);
                    sheetTaxAmt += (d.tax_amt ?? 0);
                }
                var tongJiRow = new TNDetailDTO();
                tongJiRow.item_no = "合计";
                tongJiRow.large_qty = sheetLargeAmt;
                tongJiRow.real_qty = sheetRealAmt;
                tongJiRow.sub_amt = sheetAmt;
                tongJiRow.sale_total = sheet_adj_amt;
                tongJiRow.tax_amt = sheetTaxAmt;
                result.Add(tongJiRow);
            }
            // Reached only for a null or empty list; the row then carries only the label.
            if (result.Count == 0)
            {
                var tongJiRow = new TNDetailDTO();
                tongJiRow.item_no = "合计";
                result.Add(tongJiRow);
            }
            return result;
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            // The enter, scan, selection and import lookups all use CreateBaseWhereExpr, so one
            // filter governs every way an item is picked.
            var result = CreateBaseWhereExpr(dicQueryParams);
            return result;
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The local named branchNo is read from the dBranchNo key and dBranchNo from the
            // branchNo key, so the scheme-price lookup receives the query's dBranchNo first and
            // its branchNo second. The retail price is taken for stockNo with type "2", and a
            // missing price leaves the item's current value.
            var branchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { item.item_no }, branchNo, dBranchNo, curBranchNo);
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.scheme_price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var result = CreateBaseWhereExpr(dicQueryParams);
            return result;
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(
           Dictionary<string, object> dicQueryParams)
        {
            var result = CreateBaseWhereExpr(dicQueryParams);
            return result;
        }

        public override void CompletePriceInfo(List<TNDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId,
            string curBranchNo)
        {
            // Batch form: one scheme-price query and one retail-price query for all items, then a
            // match by item_no; items sharing an item_no get the same prices. The branch keys are
            // read crosswise, as in the single-item form.
            var item_nos = items.Select(p => p.item_no).ToList();
            var branchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(item_nos, branchNo, dBranchNo, curBranchNo);
            List<PriceDTO> salePriceList = getItemPriceBase(item_nos, stockNo,"2");
            items.ForEach(
                p =>
                {
                    // The first price with the item's number wins; when there is no match, the
                    // item's existing price stays.
                    var schemePrice = priceLst.FirstOrDefault(s=>s.item_no == p.item_no);
                    if (schemePrice != null) p.price = schemePrice.price;
                    var salePrice = salePriceList.FirstOrDefault(s=>s.item_no == p.item_no);
                    if (salePrice != null) p.sale_price = salePrice.price;
                });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var result = CreateBaseWhereExpr(dicQueryParams);
            return result;
        }

        ///<summary>
        ///生成查询商品的基础where条件表达式：试用商品且非捆绑商品。
        ///</summary>
        ///<returns>where条件表达式</returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Returns two separate conditions: the item's try_flag must be "1", and it must not be
            // a bundle (combine_sta "1").
            var result = new List<Expression<Func<InnerItemInfo, bool>>>();
            result.Add(t => t.try_flag == "1");
            result.Add(t => t.combine_sta != "1");
            return result;
        }
        ///<summary>
        ///查询单据编号列表。
        ///</summary>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            // Lists approved sheets (approve_flag "1") of type sheetType whose order_status is
            // null, "0" or "1". The repository orders them by sheet_no, pages them and fills
            // total.
            var where = new List<Expression<Func<t_im_sheet_master, bool>>>();
            where.Add(m => m.trans_no == sheetType);
            // A blank or whitespace-only query adds no number filter; otherwise the trimmed text
            // must occur within sheet_no.
            if (!string.IsNullOrWhiteSpace(query))
            {
                where.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            where.Add(m => m.order_status == null || m.order_status == "0" || m.order_status == "1");
            where.Add(m => m.approve_flag == "1");
            var src = Repository.Query<t_im_sheet_master, string>(where, m => m.sheet_no, false, pageIndex, pageSize, out total);
            var dto = Convert2SheetNoDTO(src);
            return dto;
        }
        public override void CreatePosPrintContent(PosPrintDTO printDto, TNMasterDTO master, List<TNDetailDTO> details)
        {
            var html = new StringBuilder();
            // Builds the receipt as one HTML table written into printDto.content. The printDto
            // style values and title, like the sheet text, pass through WebUtility.HtmlEncode
            // before insertion.
            html.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + WebUtility.HtmlEncode(Convert.ToString(printDto.tbWidth)) + ";font-size:" + WebUtility.HtmlEncode(Convert.ToString(printDto.fontSize)) + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            html.Append("<tr style=\"height:" + WebUtility.HtmlEncode(Convert.ToString(printDto.titleHeight)) + ";\"><td align=\"center\"  colspan=\"2\">" + WebUtility.HtmlEncode(Convert.ToString(printDto.title)) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, branch_name, d_branch_name and each detail's item_no and item_name are
            // trimmed, so they must be non-null or a NullReferenceException is thrown.
            html.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">正品仓:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">试用仓:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // An approval time appears only when work_date has a value, in the current culture's
            // default format.
            html.Append("<tr><td  colspan=\"2\">审核时间:" + (!master.work_date.HasValue ? "" : WebUtility.HtmlEncode(master.work_date.ToString())) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            html.Append("<tr><td  colspan=\"2\">");
            html.Append("<table border=\"0\"  style=\"width:97%;font-size:" + WebUtility.HtmlEncode(Convert.ToString(printDto.fontSize)) + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            html.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            var totalDetailLargeQty = 0M;
            foreach (var detail in details)
            {
                html.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(detail.item_no.Trim()) + "/</td></tr>");
                // Each quantity is rounded to 2 decimals with the to-even default, and the same
                // rounded value is summed, so the total matches the printed lines. For example,
                // 1.234 and 2.346 print 1.23 and 2.35 and total 3.58. A null real_qty converts to
                // 0.
                html.Append("<tr><td>" + WebUtility.HtmlEncode(detail.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(detail.real_qty), 2) + "</td></tr>");
                totalDetailLargeQty += Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }
            html.Append("</table>");
            html.Append("</td></tr>");

            html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            html.Append("<tr><td>合计:</td><td align=\"right\">" + totalDetailLargeQty + "&nbsp;</td></tr>");
            html.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            html.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            html.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            html.Append("</table>");
            printDto.content = html.ToString();
        }

        public bool TransApprArea
        {
            // Each switch calls the settings service on every read; nothing is cached.
            get { return _doSetSrv.TransApprArea(); }
        }

        public bool TransApprHQ
        {
            get { return _doSetSrv.TransApprHQ(); }
        }

        public bool GarritixInOut
        {
            get { return _doSetSrv.GarritixInOut(); }
        }

        public bool TryChangeBySheet
        {
            get { return _doSetSrv.TryChangeBySheet(); }
        }

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Stays an IQueryable: only the sale_flag "2" exclusion is added, and nothing is
            // executed here.
            var result = items.Where(e => e.sale_flag != "2");
            return result;
        }

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Runs the query for items that have sale_flag "2", are bundles, or lack try_flag "1",
            // and builds an HTML message grouping their numbers. It returns true in every case, so
            // callers learn of rejected items only through msg, which is empty when nothing
            // matches.
            var invalidItems = items.Where(e => e.sale_flag == "2" || e.combine_sta == "1" || e.try_flag != "1").ToList();
            msg = string.Empty;
            if (invalidItems.Count > 0)
            {
                string combineMsg = string.Empty, notTryMsg = string.Empty, eliminatedMsg = string.Empty;
                foreach (var item in invalidItems)
                {
                    // Each item is listed once, under the first group it matches, in the order
                    // sale_flag "2", bundle, then not try_flag "1".
                    if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(eliminatedMsg))
                        {
                            eliminatedMsg = "<br>已淘汰：";
                        }
                        // Item numbers are HTML-encoded because the message itself carries <br>
                        // markup.
                        eliminatedMsg += string.Format("{0},", WebUtility.HtmlEncode(item.item_no));
                    }
                    else if (item.combine_sta == "1")
                    {
                        if (string.IsNullOrWhiteSpace(combineMsg))
                        {
                            combineMsg = "<br>捆绑商品：";
                        }
                        combineMsg += string.Format("{0},", WebUtility.HtmlEncode(item.item_no));
                    }
                    else if (item.try_flag != "1")
                    {
                        if (string.IsNullOrWhiteSpace(notTryMsg))
                        {
                            notTryMsg = "<br>非试用商品：";
                        }
                        notTryMsg += string.Format("{0},", WebUtility.HtmlEncode(item.item_no));
                    }
                }
                // Groups are appended bundle first, then not-try, then sale_flag "2", each with
                // its trailing comma replaced by 。. For example, A with sale_flag "2" and bundle B
                // give <br>捆绑商品：B。<br>已淘汰：A。
                if (!string.IsNullOrWhiteSpace(combineMsg))
                {
                    msg += combineMsg.Substring(0, combineMsg.Length - 1) + "。";
                }
                if (!string.IsNullOrWhiteSpace(notTryMsg))
                {
                    msg += notTryMsg.Substring(0, notTryMsg.Length - 1) + "。";
                }
                if (!string.IsNullOrWhiteSpace(eliminatedMsg))
                {
                    msg += eliminatedMsg.Substring(0, eliminatedMsg.Length - 1) + "。";
                }
            }
            return true;
        }

        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // Returns the number of usable matches and fills validItems; 0 means rejection, with
            // msg set. A null list counts as empty and is reported as not found. A single match
            // gets a specific reason, checked stock/bundle first and sale_flag "2" second.
            validItems = new List<InnerItemInfo>();
            var source = items ?? new List<InnerItemInfo>();
            if (source.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            if (source.Count == 1)
            {
                var item = source.First();
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }
                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // Several matches are filtered without messages and fail only if none survive. For
            // example, three matches with one sale_flag "2" and one neither stock-managed nor a
            // bundle return 1.
            validItems = source.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps only items whose sale_flag is not "2" and whose item_stock is "1". A null list
            // throws ArgumentNullException from Where.
            var result = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return result;
        }

        /// <summary>
        /// Fixed order, first failure wins: purchase status "1", then stock or bundle, then
        /// sale_flag "3", then sale_flag "2". An item failing several checks reports only the
        /// earliest.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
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
            if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        protected override List<TNItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection is part of the query, so the query provider translates it and it runs
            // when ToList executes. purchase_spec, purchase_tax, scheme_price and avg_cost map to
            // spec, tax, price and cost_price.
            var result = items.Select(item => new TNItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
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
                valid_days = item.valid_days,
                stock_qty = item.stock_qty
            });
            return result.ToList();
        }

        protected override TNItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Single-item form of the selection-list mapping, done in memory.
            var dto = new TNItemDTO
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
                valid_days = item.valid_days,
                stock_qty = item.stock_qty
            };
            return dto;
        }

        protected override List<TNDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Query-side projection of new detail rows, with quantities and amounts starting at 0
            // and memo empty; it runs at ToList.
            var result = items.Select(item => new TNDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                valid_days = item.valid_days,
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
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = ""
            });
            return result.ToList();
        }

        protected override TNDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // In-memory detail row for one picked item; quantities and amounts start at 0, so
            // sheet totals are unaffected until a quantity is entered.
            return new TNDetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                valid_days = item.valid_days,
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

        protected override void RefreshScanDetailDTO(TNDetailDTO d)
        {
            // Recomputes a row from real_qty, spec, price, sale_price and tax: large_qty =
            // real_qty/spec (a null or 0 spec divides by 1), sub_amt = price×real_qty, sale_total
            // = sale_price×real_qty, tax_amt = sub_amt×tax/(tax+1), avg_rate =
            // (sale_total−sub_amt)/sale_total. For example, real_qty 24, spec 12, price 4.52,
            // sale_price 6 and tax 0.13 give large_qty 2, sub_amt 108.48, sale_total 144, tax_amt
            // 12.48 and avg_rate about 0.2467.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            // Order matters: tax_amt reads the sub_amt computed just above, and avg_rate reads the
            // new sale_total and sub_amt.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            var saleTotal = d.sale_total ?? 0;
            // When sale_total is 0 the divisor becomes 1, so avg_rate equals −sub_amt rather than
            // causing a division by zero.
            d.avg_rate = (saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        protected override void RefreshItemDTO(TNItemDTO d)
        {
            // The same arithmetic as RefreshScanDetailDTO, applied to a selection-list row.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            var saleTotal = d.sale_total ?? 0;
            d.avg_rate = (saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        protected override void RefreshImportDetailDTO(TNDetailDTO d)
        {
            // The same arithmetic for an imported row whose fields are already set.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            var saleTotal = d.sale_total ?? 0;
            d.avg_rate = (saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        protected override void RefreshImportDetailDTO(TNDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Copies only mapped columns whose dest is real_qty, price, item_barcode, produce_date
            // or valid_date, each read from the row column named by source through SIConverter;
            // other dest names are ignored. The amounts are then recomputed as in
            // RefreshScanDetailDTO, so an imported quantity or price flows into them.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        // DataRow's string indexer throws ArgumentException when the row has no
                        // column named source.
                        d.real_qty = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[map.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                }
            }
            // Runs after all mappings, so the recomputation sees every imported value regardless
            // of the column order.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            var saleTotal = d.sale_total ?? 0;
            d.avg_rate = (saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            // Asks CommonAppService for branches with fixed filter arguments and no page limits,
            // and returns the first one. An empty result gives a new empty BranchDTO, never null.
            // total only satisfies the out parameter.
            var commonSrv = new CommonAppService();
            int total;
            var branches = commonSrv.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty, null, null, out total, currentOperId, "0", "0", "");
            if (branches.Count > 0)
            {
                return branches[0];
            }
            return new BranchDTO();
        }
	}
}
