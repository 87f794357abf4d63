/*
 * Fills in the "TI" sheet specifics for the generic BaseBusinessAppService. DTOs map to
 * t_im_sheet_master and t_im_sheet_detail entities for the new, update and approve paths, and
 * selector lists name the properties tied to each path. Before approval, zero-quantity lines are
 * dropped, and the trimmed sheet is validated and saved first. Item lookups filter to items with
 * try_flag "1" that are not bundles, explain rejected items in an HTML message and price
 * candidates from branches in the query dictionary. The Refresh methods recompute the derived
 * quantity and amount fields.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using Microsoft.CSharp.RuntimeBinder;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class TIAppService : BaseBusinessAppService<TIMasterDTO, TIDetailDTO, TIOrderDTO, TIItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Settings service behind TransApprArea, TransApprHQ and GarritixInOut, queried on every
        /// read.
        /// </summary>
        private IDOSetting _doSetSrv;

        /// <summary>
        /// Issues the number of each new sheet in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        public TIAppService() : base(new TIValidator())
        {
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Casts on every access and throws InvalidCastException if the base validator does not
        /// implement ITIValidator.
        /// </summary>
        protected virtual ITIValidator Validator { get { return (ITIValidator)base.SheetValidator; } }

        /// <summary>
        /// A null dto yields null. The operator stamped on the sheet is the operId argument, not a
        /// DTO field. The status fields start at fixed values: not approved, order status Not,
        /// db_no "+" and trans_no "TI", and trans_no is the field QuerySheetNoList matches against
        /// sheetType.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(TIMasterDTO dto, string operId, string branchNo)
        {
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
            master.sheet_no = _sheetNoSrv.GetSheetNo("TI", branchNo);//单号生成
            master.branch_flag = branchNo;//总部的单号区域为门店的prefix
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = "+";
            master.trans_no = "TI";
            return master;
        }

        /// <summary>
        /// Builds the edit entity keyed by dto.sheet_no and puts approve_flag and order_status back
        /// to their initial values. A null dto throws NullReferenceException.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TIMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master master = new t_im_sheet_master();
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
        /// Copies values that exist only after the insert, chiefly the issued sheet_no and
        /// time_stamp, onto mstDTO along with the operator's id and name.
        /// </summary>
        protected override void DealNewReturnMasterDTO(TIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName,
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
        /// After an edit, only the modifier's name and time_stamp are refreshed.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(TIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Maps one detail DTO under sheetNo, which takes the place of the DTO's own sheet number.
        /// The DTO's price is stored as valid_price, and order_qty is always 0.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TIDetailDTO dto)
        {
            t_im_sheet_detail entity = new t_im_sheet_detail();
            entity.flow_id = dto.flow_id;
            entity.row_id = dto.row_id;
            entity.item_no = dto.item_no;
            entity.large_qty = dto.large_qty;
            entity.sale_price = dto.sale_price;
            entity.memo = dto.memo;
            entity.real_qty = dto.real_qty;
            entity.order_qty = 0;
            entity.sheet_no = sheetNo;
            entity.item_barcode = dto.item_barcode;
            entity.produce_date = dto.produce_date;
            entity.sub_amt = dto.sub_amt;
            entity.tax = dto.tax;
            entity.valid_date = dto.valid_date;
            entity.valid_price = dto.price;
            return entity;
        }

        /// <summary>
        /// Returns a new list on each call, with each entry a property selector for the master
        /// update path.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> lst = new List<Expression<Func<t_im_sheet_master, object>>>();
            lst.Add(e => e.branch_no);
            lst.Add(e => e.d_branch_no);
            lst.Add(e => e.memo);
            lst.Add(e => e.order_man);
            lst.Add(e => e.sheet_amt);
            lst.Add(e => e.supcust_no);
            lst.Add(e => e.pay_date);
            lst.Add(e => e.work_date);
            lst.Add(e => e.sheet_amt);
            lst.Add(e => e.voucher_no);
            lst.Add(e => e.sale_way);
            return lst;
        }

        /// <summary>
        /// Detail properties for the update path; valid_price is the column where CreateDetail
        /// stores the DTO's price.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_detail, object>>> lst = new List<Expression<Func<t_im_sheet_detail, object>>>();
            lst.Add(e => e.item_no);
            lst.Add(e => e.large_qty);
            lst.Add(e => e.memo);
            lst.Add(e => e.order_qty);
            lst.Add(e => e.orgi_price);
            lst.Add(e => e.produce_date);
            lst.Add(e => e.real_qty);
            lst.Add(e => e.sale_price);
            lst.Add(e => e.sheet_no);
            lst.Add(e => e.sub_amt);
            lst.Add(e => e.valid_date);
            lst.Add(e => e.tax);
            lst.Add(e => e.valid_price);
            lst.Add(e => e.item_barcode);
            return lst;
        }

        /// <summary>
        /// Both save hooks pass straight through to the base with unchanged arguments.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {

            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }


        /// <summary>
        /// confirm_man and work_date record who approved the sheet and when, in local server time.
        /// Together with approve_flag, they are exactly the columns that GetMasterApproveProperties
        /// lists.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_im_sheet_master master = new t_im_sheet_master();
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
        /// isApproved is set to true without reading the entity's approve_flag.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(TIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Only the three approval stamps are named for the approve path.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> prop = new List<Expression<Func<t_im_sheet_master, object>>>();
            prop.Add(e => e.approve_flag);
            prop.Add(e => e.confirm_man);
            prop.Add(e => e.work_date);
            return prop;
        }

        /// <summary>
        /// Strips zero-quantity lines before approval; a line whose real_qty is null is not equal
        /// to 0 and stays. When lines are removed, the rest must be non-empty, and they are
        /// validated and saved as an update before the base approval check runs on the trimmed
        /// list. Any exception becomes err with a false result.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //单据商品明细中qty=0直接删除该商品明细
                List<t_im_sheet_detail> zeroQtyDetails = details.Where(x => x.real_qty == 0).ToList();
                if (zeroQtyDetails != null && zeroQtyDetails.Count > 0)
                {
                    // The loop walks the separate zeroQtyDetails list, so details can be changed
                    // without breaking the enumeration. details is the caller's list object, so
                    // the caller also sees those lines gone.
                    foreach (t_im_sheet_detail t in zeroQtyDetails) 
                    {
                        details.Remove(t);
                    }
                    // Every line had zero quantity, for example two lines both at 0, so nothing is
                    // left to approve and approval stops with an error.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The zero-quantity lines go to both the validator and SaveUpdate alongside
                    // the trimmed details. A false from either one stops approval, with err as
                    // they set it.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, zeroQtyDetails, ref err,null))
                        return false;
                   if (!SaveUpdate(master, details, null, zeroQtyDetails, null, operId, branchNo, ref err))
                        return false;

                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Returns a blank master whose voucher_no refers back to this sheet number.
        /// </summary>
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            t_im_sheet_master newMaster = new t_im_sheet_master();
            newMaster.voucher_no = master.sheet_no;
            return newMaster;
        }

        protected override TIMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new TIMasterDTO();
        }

        /// <summary>
        /// Exact match on sheet_no, materialized with ToList; an unknown number gives an empty
        /// list.
        /// </summary>
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// 更新价格信息，子类需要根据业务要求实现
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo">当前登入门店号</param>
        /// <param name="queryParams">参数</param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, Object> queryParams)
        {
            // dBranchNo becomes toBranchNo and branchNo becomes fromBranchNo. An absent key gives
            // "", and so does a null value, since Convert.ToString of a null object returns an
            // empty string.
            string toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var priceLst = base.GetSchemePrice(new List<string>() { obj.item_no }, toBranchNo, fromBranchNo, loginBranchNo);
            // The sale price is looked up at the login branch with the fixed argument "2". Only
            // the first entry of each list is used, and an empty list leaves the field unchanged.
            var salePriceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            if (priceLst.Any()) obj.price = priceLst.First().price;//批发价
            if (salePriceLst.Any()) obj.sale_price = salePriceLst.First().price;//基价
        }

        /// <summary>
        /// Reads the stock of one item at two branches: branchNo fills stock_qty and fromBranchNo
        /// fills other_stock.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, Object> queryParams)
        {
            string toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, toBranchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, Object> queryParams, List<string> itemNos)
        {
            // Needs "loginBranchNo" in queryParams: a missing key throws KeyNotFoundException, and
            // a non-string value throws InvalidCastException.
            var logingBranchNo = (string)queryParams["loginBranchNo"];
            var priceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, logingBranchNo);
            return priceLst;
        }

        /// <summary>
        /// Always returns one row, labelled "合计" (total). Null fields count as 0, so real_qty
        /// values of 2, null and 4.5 sum to 6.5. With null or empty details, the row carries only
        /// the label.
        /// </summary>
        public override List<TIDetailDTO> GetFooterDTO(List<TIDetailDTO> details)
        {
            List<TIDetailDTO> data = new List<TIDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal price_amt = 0, sale_amt = 0, tax_amt = 0;
                decimal sumRealQty = 0, sumLargeQty = 0;
                foreach (var item in details)
                {
                    sumLargeQty = sumLargeQty + (item.large_qty ?? 0);
                    sumRealQty = sumRealQty + (item.real_qty ?? 0);
                    price_amt = price_amt + (item.sub_amt ?? 0);
                    sale_amt = sale_amt + (item.sale_total ?? 0);
                    tax_amt = tax_amt + (item.tax_amt ?? 0);
                }
                TIDetailDTO dto = new TIDetailDTO();
                dto.item_no = "合计";
                dto.large_qty = sumLargeQty;
                dto.real_qty = sumRealQty;
                dto.sub_amt = price_amt;
                dto.sale_total = sale_amt;
                dto.tax_amt = tax_amt;
                data.Add(dto);
            }
            if (data.Count == 0)
            {
                TIDetailDTO dto = new TIDetailDTO();
                dto.item_no = "合计";
                data.Add(dto);
            }
            return data;
        }

        #region 输入条码、扫描条码
        /// <summary>
        /// 按商品号录入商品的where血统
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Entered numbers, scans, the select window and imports all return
            // CreateBaseWhereExpr, so a change there applies to all four.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Looks up two prices for one item: the scheme price from dBranchNo to branchNo, with
        /// curBranchNo as the login branch, and the sale price at stockNo. The values found go to
        /// scheme_price and sale_price, which Convert2ItemDTO and Convert2TDetailDTO copy to price
        /// and sale_price.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            // Because the list comes first, these argument types select the base four-argument
            // overload, not the dictionary overload declared in this class.
            var priceLst = GetSchemePrice(new List<string>() { item.item_no }, toBranchNo, fromBranchNo, curBranchNo);
            var salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");

            if (priceLst.Any()) item.scheme_price = priceLst.First().price;//批发价
            if (salePriceLst.Any()) item.sale_price = salePriceLst.First().price;//销售价 
        }

        /// <summary>
        /// 扫描输入商品的where血统
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #endregion

      

        #region 商品选择窗口
        //选择商品
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        //选择商品
        public override void CompletePriceInfo(List<TIDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Fetches both price lists once for the whole batch and matches entries by item_no. An
            // item without an entry keeps its current price, and when there are duplicate entries
            // the first one wins.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            string toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            string fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var priceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, curBranchNo);
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            items.ForEach(p =>
            {
                if (priceLst.Any(s => s.item_no == p.item_no)) p.price = priceLst.First(s => s.item_no == p.item_no).price;
                if (salePriceLst.Any(s => s.item_no == p.item_no)) p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            });
        }
        #endregion

        #region 导入明细
        //导入Item
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion 

        #region 公共方法

        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // A new list is built on each call, so a caller can append to it without affecting
            // later calls; the two predicates are separate entries.
            var exprs = new List<Expression<Func<InnerItemInfo, bool>>>();
            //用于试用的商品
            exprs.Add(t => t.try_flag == "1");
            //非捆绑商品
            exprs.Add(t => t.combine_sta != "1");
            return exprs;
        }
        #endregion

        #region 分页查询单号的血统
        /// <summary>
        /// 分页查询单号的血统
        /// </summary>
        /// <param name="sheetType"></param>
        /// <param name="tradeType"></param>
        /// <param name="queryExp"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType,
            List<Expression<Func<t_im_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {

            // The caller's list is extended in place, so reusing one list across calls keeps
            // adding the same three filters. Results are limited to sheets whose trans_no equals
            // sheetType, with approve_flag "1" and order_status "0" or "3".
            if (queryExp == null) queryExp = new List<Expression<Func<t_im_sheet_master, bool>>>();
            queryExp.Add(m => m.trans_no == sheetType);
            queryExp.Add(m => m.approve_flag == "1");
            queryExp.Add(m => m.order_status == "0" || m.order_status == "3");

            // Paging and ordering by sheet_no are delegated to Repository.Query, which also
            // supplies total.
            var query = Repository.Query<t_im_sheet_master, string>(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);
            var list = Convert2SheetNoDTO(query);
            return list;
        }
        #endregion
        #region pos 打印
        /// <summary>
        /// Renders the receipt as an HTML table into printDto.content. sheet_no, branch_name,
        /// d_branch_name and each item_no and item_name are trimmed, so they must be non-null;
        /// memo, confirm_manName and oper_name are only HTML-encoded. work_date prints in the
        /// server's default DateTime format.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, TIMasterDTO master, List<TIDetailDTO> details)
        {
            StringBuilder html = new StringBuilder();
            html.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            html.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            html.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">发放:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">领用:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            html.Append("<tr><td  colspan=\"2\">");
            html.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            html.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // Quantities are rounded to two decimals before summing, so the total agrees with the
            // printed lines. Midpoints round to even: 2.004 and 1.255 print as 2.00 and 1.26 and
            // total 3.26.
            decimal realQty = 0;
            foreach (TIDetailDTO item in details)
            {
                html.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(item.item_no.Trim()) + "/</td></tr>");
                html.Append("<tr><td>" + WebUtility.HtmlEncode(item.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim() + "</td></tr>");
                realQty = realQty + Math.Round(Convert.ToDecimal(item.real_qty), 2);
            }
            html.Append("</table>");
            html.Append("</td></tr>");
            html.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            html.Append("<tr><td>合计:</td><td align=\"right\">" + realQty.ToString() + "&nbsp;</td></tr>");
            html.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            html.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            html.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            html.Append("</table>");
            printDto.content = html.ToString();
        }
        #endregion


        /// <summary>
        /// Each flag calls the settings service on every read.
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

        #region 扫描条码 输入条码

        /// <summary>
        /// Excludes only items with sale_flag "2". The query stays deferred and runs wherever the
        /// caller enumerates it.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items.Where(e => e.sale_flag != "2");

            return items;
        }

        /// <summary>
        /// Collects the items that break the lookup rules into an HTML message and always returns
        /// true; reassigning items changes only this method's copy. Each item lands in the first
        /// group that matches, checked in the order sale_flag "2", then bundle, then try_flag. With
        /// no such items, msg is "".
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {

            items = items.Where(e => e.sale_flag == "2" || e.combine_sta == "1" || e.try_flag != "1");

            // The query executes once here.
            List<InnerItemInfo> loadLst = items.ToList();
            if (loadLst.Count <= 0)
            {
                msg = "";
                return true;
            }

            var str1 = "";
            var str2 = "";
            var str3 = "";
            var str4 = "";
            msg = "";
            foreach (var item in loadLst)
            {
                if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(str4)) str4 = "<br>已淘汰：";
                    str4 += string.Format("{0},", WebUtility.HtmlEncode(item.item_no));
                }
                else if (item.combine_sta == "1")
                {
                    if (string.IsNullOrWhiteSpace(str1)) str1 = "<br>捆绑商品：";
                    str1 += string.Format("{0},", WebUtility.HtmlEncode(item.item_no));
                }
                else if (item.try_flag != "1")
                {
                    if (string.IsNullOrWhiteSpace(str3)) str3 = "<br>非试用商品：";
                    str3 += string.Format("{0},", WebUtility.HtmlEncode(item.item_no));
                }
            }
            // Groups are appended in the order bundle, non-trial, eliminated, each with its
            // trailing comma replaced by "。". With A eliminated and B and C non-trial, msg becomes
            // "<br>非试用商品：B,C。<br>已淘汰：A。".
            if (!string.IsNullOrWhiteSpace(str1)) { str1 = str1.Substring(0, str1.Length - 1); msg += (str1 + "。"); }
            if (!string.IsNullOrWhiteSpace(str2)) { str2 = str2.Substring(0, str2.Length - 1); msg += (str2 + "。"); }
            if (!string.IsNullOrWhiteSpace(str3)) { str3 = str3.Substring(0, str3.Length - 1); msg += (str3 + "。"); }
            if (!string.IsNullOrWhiteSpace(str4)) { str4 = str4.Substring(0, str4.Length - 1); msg += (str4 + "。"); }
            return true;
        }

        /// <summary>
        /// Returns the survivor count and fills validItems, writing msg only on failure. A single
        /// match gets a specific reason, checked stock and bundle first and then sale_flag. Several
        /// matches are filtered silently to items whose sale_flag is not "2" and whose item_stock
        /// or combine_sta is "1". For example, four matches where one has item_stock "0" and
        /// combine_sta "0" return 3.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> temp = items ?? new List<InnerItemInfo>();
            if (temp.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else
            {
                if (temp.Count == 1)
                {
                    var item = temp.First();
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
                validItems = temp.Where(e => e.sale_flag != "2"
                    && (e.item_stock == "1" || e.combine_sta == "1")
                    ).ToList();
            }
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            else
            {
                return validItems.Count;
            }
        }

        /// <summary>
        /// Keeps items whose sale_flag is not "2" and whose item_stock is "1", which is narrower
        /// than the ValidateItems filter.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2"
                    && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")
                    ).ToList();
            return validItems;
        }
        #endregion
        #region 选择相关

        /// <summary>
        /// Rules run in order, and the first failure sets msg. An item with status "1", item_stock
        /// "0", combine_sta "1" and sale_flag "2" passes the stock rule and fails as eliminated.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")          //商品状态！=开放——>不允许采购
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            else if (item.item_stock != "1" && item.combine_sta != "1")                         //是否管理库存！=1 并且 捆绑商品类型！=非捆绑商品
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "3")     //销售即时静态（SALE_FLAG）    停购——>已停购，禁止发生采购业务
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "2")//销售即时静态（SALE_FLAG）    淘汰——>已淘汰，禁止发生任何业务
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// The projection is composed into the query and runs once at ToList. spec and tax come
        /// from purchase_spec and purchase_tax, price from scheme_price and cost_price from
        /// avg_cost.
        /// </summary>
        protected override List<TIItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var temp = from item in items
                       select new TIItemDTO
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
                           product_area = item.product_area,//区位
                           stock_qty = item.stock_qty,
                       };
            return temp.ToList();
        }

        /// <summary>
        /// In-memory counterpart of the queryable overload with the same field mapping; the two
        /// must change together.
        /// </summary>
        protected override TIItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TIItemDTO dto = new TIItemDTO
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
                    stock_qty = item.stock_qty,
                };
            return dto;
        }

        /// <summary>
        /// New detail lines start with quantities, amounts and tax_amt at 0 and an empty memo,
        /// carrying only prices and item data. The query runs once at ToList.
        /// </summary>
        protected override List<TIDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var temp = from item in items
                       select new TIDetailDTO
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
                           item_price = item.item_price,
                           pro_code1 = item.pro_code1,
                           pro_code2 = item.pro_code2,
                           pro_code3 = item.pro_code3,
                           pro_code4 = item.pro_code4,
                           pro_code5 = item.pro_code5,
                           pro_code6 = item.pro_code6,
                           stock_type = item.stock_type,
                           product_area = item.product_area,//区位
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
            return temp.ToList();
        }

        protected override TIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new TIDetailDTO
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
        /// The same formulas appear in all four Refresh methods and must be kept in step. A null
        /// or zero spec counts as 1.
        /// </summary>
        protected override void RefreshScanDetailDTO(TIDetailDTO d)
        {
            // Traced with real_qty 24, spec 12, price 5, sale_price 6 and tax 0.13: large_qty 2,
            // sub_amt 120, sale_total 144, tax_amt 120 × 0.13 / 1.13 ≈ 13.81 (the tax contained in
            // a tax-inclusive amount) and avg_rate (144 − 120) / 144 ≈ 0.1667. A spec of 0 makes
            // large_qty equal real_qty, and a sale_total of 0 divides by 1, so avg_rate becomes
            // −sub_amt.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            decimal _sale_total = (d.sale_total ?? 0);
            d.avg_rate = (_sale_total - (d.sub_amt ?? 0)) / (_sale_total == 0 ? 1 : _sale_total);
        }

        protected override void RefreshItemDTO(TIItemDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            decimal _sale_total = (d.sale_total ?? 0);
            d.avg_rate = (_sale_total - (d.sub_amt ?? 0)) / (_sale_total == 0 ? 1 : _sale_total);
        }

        protected override void RefreshImportDetailDTO(TIDetailDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            decimal _sale_total = (d.sale_total ?? 0);
            d.avg_rate = (_sale_total - (d.sub_amt ?? 0)) / (_sale_total == 0 ? 1 : _sale_total);
        }

        /// <summary>
        /// Copies the mapped import columns onto the DTO, then recomputes the derived fields from
        /// the new values. Only the five dest names handled here have any effect, and a later map
        /// with the same dest overwrites an earlier one. A source column absent from the row makes
        /// the DataRow indexer throw.
        /// </summary>
        protected override void RefreshImportDetailDTO(TIDetailDTO d, List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            foreach (var groupColumn in columnMaps)
            {
                switch (groupColumn.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[groupColumn.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[groupColumn.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[groupColumn.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[groupColumn.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[groupColumn.source]);
                        break;
                }
            }
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);
            decimal _sale_total = (d.sale_total ?? 0);
            d.avg_rate = (_sale_total - (d.sub_amt ?? 0)) / (_sale_total == 0 ? 1 : _sale_total);
        }
        #endregion
        /// <summary>
        /// 获取门店经营性质为试用中心的门店
        /// </summary>
        /// <returns></returns>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            // Asks CommonAppService for branches with fixed filter arguments and returns the first
            // one, or an empty BranchDTO when none match; total is discarded.
            var commSrv = new CommonAppService();
            int total = 0;
            var list = commSrv.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty, null, null, out total, currentOperId, "0", "0", "");
            if (list.Count > 0)
                return list[0];
            else
                return new BranchDTO();
        }
    }
}
