/*
 * Implements the TC sheet service on BaseBusinessAppService for t_im_sheet_master and
 * t_im_sheet_detail records. Save and approve overrides turn TCMasterDTO and TCDetailDTO into
 * entities and supply the column lists the base class asks for. Before approval, BeforeApprove
 * strips zero-quantity rows and saves the trimmed sheet. Item entry limits candidates to trial
 * items that are not bundled, reports rejected items, and fills scheme prices, retail prices and
 * branch stock; after a scan, selection or import it recomputes the pack count, cost, retail, tax
 * and margin columns. Footer totals and an HTML receipt complete the output, and the constructor
 * creates the settings and sheet-number services used by the flag properties and CreateNewMaster.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Linq;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class TCAppService : BaseBusinessAppService<TCMasterDTO, TCDetailDTO, TCOrderDTO, TCItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Draws new sheet numbers in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Read again on each access of the three flag properties.
        /// </summary>
        private IDOSetting _doSetSrv;

        #region 构造函数

        /// <summary>
        /// The TCValidator passed here is what SheetValidator returns, and BeforeApprove calls it
        /// directly.
        /// </summary>
        public TCAppService()
            : base(new TCValidator())
        {
            this._doSetSrv = new DOSetting();
            this._sheetNoSrv = new SheetNoService();
        }
        #endregion

        /// <summary>
        /// Because it uses as rather than a cast, this yields null instead of throwing when the
        /// base validator is not an ITCValidator.
        /// </summary>
        protected virtual ITCValidator Validator { get { return base.SheetValidator as ITCValidator; } }

        #region 保存
        protected override t_im_sheet_master CreateNewMaster(TCMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO returns null instead of throwing.
            if (dto == null) return null;

            var master = new t_im_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            // The number comes from the service for prefix "TC" and the login branch, which
            // branch_flag also records; dto.sheet_no is not used for a new sheet.
            master.sheet_no = _sheetNoSrv.GetSheetNo("TC", branchNo);
            master.branch_flag = branchNo;
            // A new sheet always starts unapproved with order status Not.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = "-";  //配送中心编号
            master.trans_no = "TC";
            return master;
        }

        /// <summary>
        /// There is no null check, so a null dto throws NullReferenceException; sheet_no and
        /// time_stamp from the DTO identify the row and the version the client edited.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TCMasterDTO dto, string operId, string branchNo)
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
            // Any update puts the sheet back to unapproved with order status Not.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            return master;
        }

        protected override void DealNewReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Returns the generated sheet number and the operator to the client, along with the
            // stored time stamp, amount and print count.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override void DealUpdateReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// The detail belongs to the sheetNo argument; order_qty is forced to 0, and the DTO's
        /// price is stored as valid_price.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TCDetailDTO dto)
        {
            var detail = new t_im_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.order_qty = 0;
            detail.sheet_no = sheetNo;
            detail.item_barcode = dto.item_barcode;
            detail.produce_date = dto.produce_date;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_date = dto.valid_date;
            detail.valid_price = dto.price;
            return detail;
        }

        /// <summary>
        /// Master columns handed to the base for an update; approve_flag, order_status and the
        /// operator fields are not among them.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var ps = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>>();
            ps.Add(e => e.branch_no);
            ps.Add(e => e.d_branch_no);
            ps.Add(e => e.memo);
            ps.Add(e => e.order_man);
            ps.Add(e => e.sheet_amt);
            ps.Add(e => e.supcust_no);
            ps.Add(e => e.pay_date);
            ps.Add(e => e.work_date);
            ps.Add(e => e.sheet_amt);
            ps.Add(e => e.voucher_no);
            ps.Add(e => e.sale_way);
            return ps;
        }

        /// <summary>
        /// Detail columns handed to the base for an update; flow_id and row_id are not among them.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var ps = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, object>>>();
            ps.Add(e => e.item_no);
            ps.Add(e => e.large_qty);
            ps.Add(e => e.memo);
            ps.Add(e => e.order_qty);
            ps.Add(e => e.orgi_price);
            ps.Add(e => e.produce_date);
            ps.Add(e => e.real_qty);
            ps.Add(e => e.sale_price);
            ps.Add(e => e.sheet_no);
            ps.Add(e => e.sub_amt);
            ps.Add(e => e.valid_date);
            ps.Add(e => e.tax);
            ps.Add(e => e.valid_price);
            ps.Add(e => e.item_barcode);
            return ps;
        }

        /// <summary>
        /// 保存成功之后的处理方法
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns>返回FALSE则终止单据操作</returns>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds nothing to the base hook; this is the place to act after a new sheet is saved.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 更新保存之后的处理方法
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns>返回FALSE则终止单据操作</returns>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details,
               List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails,
               string operId, string branchNo, ref string err)
        {
            // Likewise passes straight through to the base after an update save.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        #endregion

        #region 审核

        /// <summary>
        /// A null DTO gives null; otherwise the master carries the identifying fields, the
        /// approver, the current server local time and the Approved flag.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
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

        protected override void DealApproveReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date comes from the master, so the DTO reports the same time that was stored.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Only the approval flag, the approver and the approval time are listed for the approval
        /// write.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            var ps = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>>();
            ps.Add(e => e.approve_flag);
            ps.Add(e => e.confirm_man);
            ps.Add(e => e.work_date);
            return ps;
        }

        /// <summary>
        /// Runs before approval: it drops rows whose real_qty is exactly 0, refuses a sheet left
        /// with no rows, and otherwise saves the trimmed sheet before handing on to the base check.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // real_qty == 0 is false for null, so rows with no quantity are kept; for example,
                // quantities 5, 0 and null leave two rows.
                var zeroDetails = details.Where(x => x.real_qty == 0)
                       .ToList();
                if (zeroDetails != null && zeroDetails.Count > 0)
                {
                    foreach (var d in zeroDetails)
                    {
                        // Rows are removed from the caller's own list, so base.BeforeApprove and
                        // every later step see the trimmed list.
                        details.Remove(d);
                    }
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The removed rows are passed alongside the trimmed list, first to the
                    // validator and then to SaveUpdate; a false from either stops approval with
                    // err as they set it.
                    if (!base.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, zeroDetails, ref err))
                    {
                        return false;
                    }
                    if (!base.SaveUpdate(master, details, null, zeroDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // When no row has zero quantity, the save is skipped and only the base check runs.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes a false return with its message in err, so approval stops
                // instead of throwing.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 审核之后的处理方法
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns>返回FALSE则终止单据操作</returns>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Passes straight through to the base after approval.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion
        #region CreateQuickDI
        /// <summary>
        /// Builds a bare master whose only set field, voucher_no, is the given master's sheet
        /// number.
        /// </summary>
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            t_im_sheet_master tiOldMaster = new t_im_sheet_master();
            tiOldMaster.voucher_no = master.sheet_no;
            return tiOldMaster;
        }
        #endregion
        #region 查麦与输出
        protected override TCMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            // Returns an empty DTO; the master argument is not read.
            return new TCMasterDTO();
        }
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Reads every stored detail row whose sheet_no exactly matches the argument into a
            // list.
            return this.Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }
        #endregion
        #region 价格、库存等辅助信息
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Missing keys become empty strings; the scheme-price lookup takes dBranchNo as its
            // second argument and branchNo as its third, with the login branch last.
            string stockNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { obj.item_no }, dBranchNo, stockNo, loginBranchNo);
            // The retail list ("2") is read for the login branch; an empty result leaves the
            // matching price on obj unchanged.
            List<PriceDTO> salePriceLst = this.getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");  //零售价
            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                obj.sale_price = salePriceLst.First().price;
            }
        }

        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // stock_qty comes from branchNo and other_stock from fromBranchNo; a missing key is
            // looked up as an empty string.
            string stockNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string stockNo2 = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            obj.stock_qty = this.getBranchStockQty(obj.item_no, stockNo);
            obj.other_stock = this.getBranchStockQty(obj.item_no, stockNo2);
        }
        #endregion
        #region 计算物价
        /// <summary>
        /// Overload that takes the branches first and the item list last, then forwards to the base
        /// in the order itemNos, toBranchNo, fromBranchNo, login branch.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Throws KeyNotFoundException when "loginBranchNo" is absent, and InvalidCastException
            // when its value is not a string.
            string userNo = (string)queryParams["loginBranchNo"];
            List<PriceDTO> list = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, userNo);

            return list;
        }
        #endregion
        #region 查询
        /// <summary>
        /// Always returns one 合计 row in which null counts as 0, so real_qty values 4, null and 1.5
        /// give 5.5; null or empty input gives a row carrying only the label.
        /// </summary>
        public override List<TCDetailDTO> GetFooterDTO(List<TCDetailDTO> details)
        {
            List<TCDetailDTO> lst = new List<TCDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal sub_amt = 0;
                decimal sale_total = 0;
                decimal tax_amt = 0;
                foreach (TCDetailDTO d in details)
                {
                    large_qty += d.large_qty ?? 0;
                    real_qty += d.real_qty ?? 0;
                    sub_amt += d.sub_amt ?? 0;
                    sale_total += d.sale_total ?? 0;
                    tax_amt += d.tax_amt ?? 0;
                }
                TCDetailDTO f = new TCDetailDTO();
                f.item_no = "合计";
                f.large_qty = large_qty;
                f.real_qty = real_qty;
                f.sub_amt = sub_amt;
                f.sale_total = sale_total;
                f.tax_amt = tax_amt;
                lst.Add(f);
            }
            if (lst.Count == 0)
            {
                TCDetailDTO f = new TCDetailDTO();
                f.item_no = "合计";
                lst.Add(f);
            }
            return lst;
        }

        #endregion

        #region 进销存输入

        /// <summary>
        /// 回车输入条件设置
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        override
        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // All four item-search paths (Enter, scan, select and import) share
            // CreateBaseWhereExpr.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 补充价格信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        override
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The retail price here is read for stockNo rather than the login branch, and the
            // scheme price lands in item.scheme_price; an empty result leaves the matching field
            // unchanged.
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { item.item_no }, dBranchNo, branchNo, curBranchNo);
            List<PriceDTO> salePriceLst = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");  //零售价
            if (priceLst.Any())
            {
                item.scheme_price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
        }

        /// <summary>
        /// 扫描条码的条件设置
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        override
        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 商品选择输入筛选条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        override
        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 更新界面明细项的价格信息
        /// </summary>
        /// <param name="items"></param>
        /// <param name="queryParams"></param>
        override
        public void CompletePriceInfo(List<TCDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // One batched lookup per price type covers every row; duplicate item numbers all take
            // the first matching entry.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(itemNos, dBranchNo, branchNo, curBranchNo);
            List<PriceDTO> salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");  //零售价
            items.ForEach((p) =>
            {
                // An item with no entry in a price list keeps its current value for that price.
                var schemePrice = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (schemePrice != null) p.price = schemePrice.price;
                var salePrice = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePrice != null) p.sale_price = salePrice.price;
            }
            );
        }

        /// <summary>
        /// 查询Excel数据的条件设置
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        override
        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 基本的条件设置
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        private List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Builds two predicates, trial items only (try_flag "1") and never bundled items;
            // GetInValidQueryableItems reports on these same two conditions.
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> wheres = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            //只允许试用商品
            wheres.Add(t => t.try_flag == "1");
            //禁止捆绑商品
            wheres.Add(t => t.combine_sta != "1");
            return wheres;
        }

        /// <summary>
        /// Renders the receipt HTML into printDto.content: header lines, an inner item table, a
        /// total, the memo and two signature rows.
        /// </summary>
        override
        public void CreatePosPrintContent(PosPrintDTO printDto, TCMasterDTO master, List<TCDetailDTO> details)
        {
            StringBuilder htmlBuilder = new StringBuilder();
            htmlBuilder.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            htmlBuilder.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            htmlBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, branch_name, d_branch_name, item_no and item_name are trimmed, so they
            // must be non-null; a null work_date prints as an empty string.
            htmlBuilder.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            htmlBuilder.Append("<tr><td  colspan=\"2\">正品仓:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            htmlBuilder.Append("<tr><td  colspan=\"2\">试用仓:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            htmlBuilder.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            htmlBuilder.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            htmlBuilder.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            htmlBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            htmlBuilder.Append("<tr><td  colspan=\"2\">");
            htmlBuilder.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            htmlBuilder.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal qty = 0;
            foreach (TCDetailDTO d in details)
            {
                htmlBuilder.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");
                // A null real_qty converts to 0, and each quantity is rounded to two places before
                // it is printed and summed; for example, 2.345 and 1.111 print as 2.34 and 1.11
                // and total 3.45.
                htmlBuilder.Append("<tr><td>" + WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                qty = qty + Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            htmlBuilder.Append("</table>");
            htmlBuilder.Append("</td></tr>");
            htmlBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            htmlBuilder.Append("<tr><td>合计:</td><td align=\"right\">" + qty.ToString() + "&nbsp;</td></tr>");
            htmlBuilder.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            htmlBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            htmlBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");

            htmlBuilder.Append("</table>");
            printDto.content = htmlBuilder.ToString();
        }

        #endregion

        /// <summary>
        /// 监守设置-【参数0102】是否需要审核方可转区部
        /// </summary>
        /// <returns></returns>
        public bool TransApprArea { get { return this._doSetSrv.TransApprArea(); } }

        /// <summary>
        ///  监守设置-【参数0103】是否需要审核方可转总部
        /// </summary>
        /// <returns></returns>
        public bool TransApprHQ { get { return this._doSetSrv.TransApprHQ(); } }

        /// <summary>
        ///监守设置-【参数0115】是否分仓
        /// </summary>
        /// <returns></returns>
        public bool GarritixInOut { get { return this._doSetSrv.GarritixInOut(); } }


        override
        protected IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Only discontinued items (sale_flag "2") are removed, and the query stays deferred.
            var validItems = items.Where(e => e.sale_flag != "2");
            return validItems;
        }

        /// <summary>
        /// Gathers items that are discontinued, bundled or not trial items into msg and returns
        /// true in both outcomes, so msg is the only signal to the caller.
        /// </summary>
        override protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items,ref string msg)
        {
            var invalidItems = items.Where(e => e.sale_flag == "2"||e.combine_sta=="1"||e.try_flag!="1");
            // ToList runs the query once, and the loop works on that snapshot.
            var itemList = invalidItems.ToList();
            if (itemList.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            else
            {
                string msg2 = string.Empty;
                string msg3 = string.Empty;
                string msg4 = string.Empty;
                string msg5 = string.Empty;
                msg = string.Empty;
                foreach (var item in itemList)
                {

                    // Each item is listed under its first matching reason only, checked in the
                    // order discontinued, bundled, non-trial; a discontinued bundled item
                    // therefore appears only as discontinued.
                    if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(msg5))
                        {
                            msg5 = "<br>已淘汰：";
                        }
                        msg5 += string.Format("{0},", item.item_no);
                    }
                    else if (item.combine_sta == "1")
                    {
                        if (string.IsNullOrWhiteSpace(msg2))
                        {
                            msg2 = "<br>捆绑商品：";
                        }
                        msg2 += string.Format("{0},", item.item_no);
                    }
                    else if (item.try_flag != "1")
                    {
                        if (string.IsNullOrWhiteSpace(msg4))
                        {
                            msg4 = "<br>非试用商品：";
                        }
                        msg4 += string.Format("{0},", item.item_no);
                    }
                }
                // Sections are appended in the order bundled, non-trial, discontinued, each with
                // its last comma cut and a 。 added; for example, A discontinued and B bundled give
                // "<br>捆绑商品：B。<br>已淘汰：A。".
                if (!string.IsNullOrWhiteSpace(msg2))
                {
                    msg2 = msg2.Substring(0, msg2.Length - 1);
                    msg = msg + msg2 + "。";
                }
                if (!string.IsNullOrWhiteSpace(msg3))
                {
                    msg3 = msg3.Substring(0, msg3.Length - 1);
                    msg = msg + msg3 + "。";
                }
                if (!string.IsNullOrWhiteSpace(msg4))
                {
                    msg4 = msg4.Substring(0, msg4.Length - 1);
                    msg = msg + msg4 + "。";
                }

                if (!string.IsNullOrWhiteSpace(msg5))
                {
                    msg5 = msg5.Substring(0, msg5.Length - 1);
                    msg = msg + msg5 + "。";
                }
            }

            return true;
        }

        override
        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is assigned on every path and stays empty when 0 is returned; a null list
            // counts as empty.
            validItems = new List<InnerItemInfo>();
            var temp = items ?? new List<InnerItemInfo>();
            if (temp.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // A single match gets a specific reason, with the stock check before the discontinued
            // check.
            if (temp.Count == 1)
            {
                var item = temp.First();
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
            // With several matches, unsuitable items are dropped without a message; for example,
            // three matches with one discontinued return 2.
            validItems = temp.Where(e => e.sale_flag != "2" && (e.item_stock == "1"||e.combine_sta=="1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }



        override
        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps items not flagged "2" whose item_stock is "1"; a bundled item without stock
            // management is not kept here.
            var result = items.Where(e => e.sale_flag != "2" && e.item_stock == "1"&&(e.item_stock=="1"||e.combine_sta=="1")).ToList();
            return result;
        }

        override
        protected bool CheckItemIsValid(DistinctInnerItemInfo item,ref string msg)
        {
            // The first failing check sets msg: status must be "1", the item must be stock-managed
            // or bundled, and sale_flag must be neither "3" nor "2".
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            else if (item.item_stock != "1"&&item.combine_sta!="1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "2")//已淘汰
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }

        override
        protected List<TCItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection runs in the query provider; this form sets neither item_price nor
            // product_area, both of which the single-item overload sets.
            var queryData = items
                               .Select(item => new TCItemDTO()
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
                                   stock_qty=item.stock_qty
                               }).ToList();

            return queryData.ToList();
        }

        override
        protected TCItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Single-item mapping: purchase_spec and purchase_tax become spec and tax,
            // scheme_price becomes price, and avg_cost becomes cost_price.
            var itemDto = new TCItemDTO()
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


        override
        protected List<TCDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Query form of the new-row mapping; quantities and amounts start at 0, and stock_type
            // and product_area are not set here.
            var queryData = items
                               .Select(item => new TCDetailDTO()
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

                                   large_qty = 0,
                                   real_qty = 0,
                                   sale_price = item.sale_price,  //零售价
                                   price = item.scheme_price,
                                   cost_price = item.avg_cost,
                                   sub_amt = 0,
                                   sale_total = 0,
                                   tax_amt = 0,
                                   memo = ""
                               }).ToList();


            return queryData;
        }

        /// <summary>
        /// Single-item new row with zeroed quantities and amounts and an empty memo, carrying the
        /// item's scheme, retail and cost prices.
        /// </summary>
        override protected TCDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {

            return new TCDetailDTO()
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
                sale_price = item.sale_price,  //零售价
                price = item.scheme_price,
                cost_price = item.avg_cost,

                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = ""
            };
        }

        override
        protected void RefreshScanDetailDTO(TCDetailDTO d)
        {
            // Derived columns. large_qty is real_qty split into packs of spec; for example, 24
            // units with spec 12 gives 2. A null or zero spec counts as 1.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            // sub_amt is the cost at scheme price, so price 5 and real_qty 10 give 50; sale_total
            // does the same with sale_price.
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            // Tax is taken out of a tax-inclusive amount: sub_amt 113 with tax 0.13 gives 113 ×
            // 0.13 / 1.13 = 13. It uses the sub_amt computed just above, so the order of these
            // lines matters.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            decimal saleTotal = d.sale_total ?? 0;
            // avg_rate is the margin's share of the retail total, so sale_total 200 and sub_amt
            // 150 give 0.25; when sale_total is 0 the divisor becomes 1, and the result is minus
            // sub_amt.
            d.avg_rate = (saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        override
        protected void RefreshItemDTO(TCItemDTO d)
        {
            // Same derivation as RefreshScanDetailDTO, applied to the item DTO in the same order.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            decimal saleTotal = d.sale_total ?? 0;
            d.avg_rate = (saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        override
        protected void RefreshImportDetailDTO(TCDetailDTO d)
        {
            // Same derivation, applied after an import row has been filled.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            decimal saleTotal = d.sale_total ?? 0;
            d.avg_rate = (saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        override
        protected void RefreshImportDetailDTO(TCDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only five destination names are copied, each read from the row column named by
            // colMap.source; any other mapping is ignored.
            foreach (ImportColumnMap colMap in columnMaps)
            {
                switch (colMap.dest)
                {
                    case "real_qty":
                        {
                            d.real_qty = importData[colMap.source].TryDec();
                            break;
                        }
                    case "price":
                        {
                            d.price = importData[colMap.source].TryDec();
                            break;
                        }
                    case "item_barcode":
                        {
                            d.item_barcode = importData[colMap.source].TryStr();
                            break;
                        }
                    case "produce_date":
                        {
                            d.produce_date = importData[colMap.source].TryDateTime();
                            break;
                        }
                    case "valid_date":
                        {
                            d.valid_date = importData[colMap.source].TryDateTime();
                            break;
                        }
                    default:
                        break;
                }
            }
            // Derived columns are recomputed after the copy, so they reflect the imported quantity
            // and price; the arithmetic matches RefreshScanDetailDTO.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            decimal saleTotal = d.sale_total ?? 0;
            d.avg_rate = (saleTotal - (d.sub_amt ?? 0)) / (saleTotal == 0 ? 1 : saleTotal);
        }


        public virtual BranchDTO GetCurrentTryStock(string logingBranch,string loginTradeType, bool isArea,string areaNo, string currentOperId)
        {
            // Fixed filter arguments select the branch list; the first entry is returned, or an
            // empty BranchDTO when none matches, and the total count is not used.
            CommonAppService commonApp = new CommonAppService();
            int qty = 0;
            var tryStockBranchLst = commonApp.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty, default(int?), default(int?), out qty, currentOperId,"0","0","");
            if (tryStockBranchLst.Count > 0) return tryStockBranchLst[0];
            return new BranchDTO();
        }
    }
}
