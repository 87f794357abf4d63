/*
 * Handles TO sheets on top of BaseBusinessAppService. Overrides build master and detail entities
 * for new, update and approve, list the columns each operation writes, and copy stored values back
 * onto the returned DTO. Approval first removes detail rows with a quantity of exactly 0 and saves
 * that change. Item entry combines a shared filter that keeps trial items and excludes bundles
 * with validity checks, price completion and recalculation of line amounts. GetFromBranches and
 * GetFromBranchById build the same filter chain over t_bd_branch_info for branch pickers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Common;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class TOAppService : BaseBusinessAppService<TOMasterDTO, TODetailDTO, TOOrderDTO, TOItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region 构造函数
        /// <summary>
        /// Supplies the three setting flags. It is created in the constructor and asked again on
        /// every read.
        /// </summary>
        private IDOSetting _doSetSrv;
        /// <summary>
        /// Used by CreateNewMaster to draw new sheet numbers.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        public TOAppService()
            : base(new TOValidator())
        {
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
        }
        /// <summary>
        /// Exposes the validator handed to the base constructor under the TO interface. The cast
        /// succeeds only while SheetValidator implements ITOValidator.
        /// </summary>
        protected virtual ITOValidator Validator
        {
            get { return (ITOValidator)SheetValidator; }
        }
        #endregion

        #region 产生单据业务对象公共函数
        protected override t_im_sheet_master CreateNewMaster(TOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields null instead of throwing.
            if (dto == null)
                return null;
            // The sheet number is drawn with the "TO" prefix for branchNo, which is also stored in
            // branch_flag, and oper_id is the operId argument. The status fields start as not
            // approved with no order status.
            var master = new t_im_sheet_master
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
                sheet_no = _sheetNoSrv.GetSheetNo("TO", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "-",
                trans_no = "TO",
            };
            return master;
        }
        protected override t_im_sheet_master CreateUpdateMaster(TOMasterDTO dto, string operId, string branchNo)
        {
            // There is no null check, so dto must be non-null. An edit puts approve_flag and
            // order_status back to their initial values and carries sheet_no to identify the
            // sheet.
            var master = new t_im_sheet_master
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
            return master;
        }
        protected override void DealNewReturnMasterDTO(TOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Returns the generated sheet number and the stored amount, print count and time
            // stamp. The operator comes from the arguments.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        protected override void DealUpdateReturnMasterDTO(TOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Only the modifier's name and the new time stamp are copied back after an update.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TODetailDTO dto)
        {
            // Rows are tied to the sheetNo argument. order_qty starts at 0, and the DTO's price is
            // stored as valid_price.
            var detail = new t_im_sheet_detail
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
            return detail;
        }
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var lst = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>>();
            // Master columns written when an existing sheet is updated. approve_flag, order_status
            // and time_stamp are set by CreateUpdateMaster but are not in this list.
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
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Detail columns written on update, including item_no and sheet_no. flow_id and
            // row_id, which CreateDetail sets, are not listed.
            var lst = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, object>>>();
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
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Nothing extra happens after a new sheet is saved. The hook reports success and
            // leaves err untouched.
            return true;
        }
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Nothing extra happens after an update is saved. The hook reports success and leaves
            // err untouched.
            return true;
        }
        #endregion

        #region 审批单据业务对象公共函数
        protected override t_im_sheet_master CreateApproveMaster(TOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            // Stamps the approver into confirm_man and the server's local DateTime.Now into
            // work_date, and sets approve_flag to Approved.
            var master = new t_im_sheet_master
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
                approve_flag = ApproveFlag.Approved,
            };
            return master;
        }
        protected override void DealApproveReturnMasterDTO(TOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date comes from the entity, so the caller sees the stored approval time.
            // isApproved is set to true without checking the entity.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            var lst = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>>();
            // Only approve_flag, confirm_man and work_date are written on approval. These are the
            // fields CreateApproveMaster sets beyond the ones it copies from the DTO.
            lst.Add(e => e.approve_flag);
            lst.Add(e => e.confirm_man);
            lst.Add(e => e.work_date);
            return lst;
        }
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // An exception from the cleanup, validation, save or base check is caught, and its
            // message is returned in err with false.
            try
            {
                // 如果有传输数量为0的数据，那么先删除掉
                List<t_im_sheet_detail> zeroDetail = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();
                // The filter above keeps only rows whose real_qty is non-null and equal to 0, so
                // null quantities stay. Example: rows with 5, 0 and null leave 5 and null in
                // details.
                if (zeroDetail != null && zeroDetail.Count > 0)
                {
                    foreach (t_im_sheet_detail d in zeroDetail)
                    {
                        // Removing rows changes the caller's list, so every later step, including
                        // the base check, sees only the remaining rows.
                        details.Remove(d);
                    }
                    // If every row had quantity 0, approval stops with an error instead of going
                    // on with an empty sheet.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The removed rows go to the update validator and then to SaveUpdate together
                    // with the trimmed list, so the removal is stored before approval continues.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, zeroDetail, ref err))
                    {
                        return false;
                    }
                    if (!this.SaveUpdate(master, details, null, zeroDetail, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // The base approval checks run on the trimmed list whether or not any row was
                // removed.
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
            // Nothing extra happens after approval. The hook returns true and leaves err
            // untouched.
            return true;
        }
        #endregion

        #region 快速领用总部业务对象公共函数
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            // The new master's only set field is voucher_no, which points at the source sheet's
            // number.
            var doMaster = new t_im_sheet_master
            {
                voucher_no = master.sheet_no
            };
            return doMaster;
        }

        protected override TOMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            // Returns an empty DTO without reading master.
            return new TOMasterDTO();
        }

        #endregion

        #region 获取单据业务对象
        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Loads every detail row whose sheet_no equals sheetNo exactly. No ordering is
            // applied.
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }
        #endregion

        #region 参照商品

        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // "dBranchNo" is passed as the receiving branch and "branchNo" as the issuing branch.
            // Missing keys become empty strings.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(new List<string>() { obj.item_no }, dBranchNo, branchNo, loginBranchNo);
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2"); //取方案价
            // Only the first entry of each single-item lookup is used. An empty lookup leaves
            // price or sale_price unchanged.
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
        ///  更改库存信息(库存，总店库存)
        /// </summary>
        /// <param name="obj">结果对象</param>
        /// <param name="loginBranchNo">当前分店编号</param>
        /// <param name="queryParams">编辑界面的查询参数</param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Missing keys pass an empty branch number to the stock lookup.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            // stock_qty is the stock at the "branchNo" branch, and other_stock the stock at
            // "fromBranchNo".
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }

        #endregion

        #region 获取商品价格
        /// <summary>
        /// 获取商品方案价
        /// </summary>
        /// <param name="toBranchNo">配货机构号</param>
        /// <param name="fromBranchNo">发货机构号</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="itemNos">商品货号集合</param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // queryParams must hold "loginBranchNo". A missing key throws KeyNotFoundException,
            // and a value that is not a string throws InvalidCastException.
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            // Reorders the arguments for the base overload, which takes the items first and the
            // login branch last.
            List<PriceDTO> priceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return priceLst;
        }

        #endregion

        #region 调价的方法
        public override List<TODetailDTO> GetFooterDTO(List<TODetailDTO> details)
        {
            // The method always returns exactly one row labelled as the total in item_no.
            List<TODetailDTO> footerDTO = new List<TODetailDTO>();
            if (details != null && details.Count > 0)
            {
                Decimal large_qty = 0;  // 数量
                Decimal real_qty = 0;    // 数量
                Decimal sub_amt = 0;    // 成本价
                Decimal sale_total = 0; // 售价
                Decimal tax_amt = 0;    // 税额
                foreach (TODetailDTO detail in details)
                {
                    // GetValueOrDefault(0) makes null values count as 0. For example, large_qty
                    // values 2, null and 1.5 sum to 3.5.
                    large_qty = large_qty + detail.large_qty.GetValueOrDefault(0);
                    real_qty = real_qty + detail.real_qty.GetValueOrDefault(0);
                    sub_amt = sub_amt + detail.sub_amt.GetValueOrDefault(0);
                    sale_total = sale_total + detail.sale_total.GetValueOrDefault(0);
                    tax_amt = tax_amt + detail.tax_amt.GetValueOrDefault(0);
                }
                TODetailDTO sum = new TODetailDTO();
                sum.item_no = "合计";
                sum.large_qty = large_qty;
                sum.real_qty = real_qty;
                sum.sub_amt = sub_amt;
                sum.sale_total = sale_total;
                sum.tax_amt = tax_amt;
                footerDTO.Add(sum);
            }
            // With null or empty details the single total row keeps its numeric fields null.
            if (footerDTO.Count == 0)
            {
                TODetailDTO sum = new TODetailDTO();
                sum.item_no = "合计";
                footerDTO.Add(sum);
            }
            return footerDTO;
        }
        #endregion

        /// <summary>
        /// 选择商品界面已选商品获取商品数据来源
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Shares CreateBaseWhereExpr with scanning, selection and import.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // "dBranchNo" supplies the receiving branch and "branchNo" the issuing branch, with
            // empty strings for missing keys.
            var toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            string branchNo = stockNo;
            // The scheme price uses curBranchNo as the login branch, while the sale price uses
            // stockNo. The first entry of each non-empty result overwrites the item's value.
            List<PriceDTO> priceLst = GetSchemePrice(new List<string>() { item.item_no }, toBranchNo, fromBranchNo, curBranchNo);
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, branchNo, "2"); //取方案价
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
        /// 扫描条码获取商品数据来源
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Scanning applies the same base filter as item entry.
            return CreateBaseWhereExpr(dicQueryParams);

        }

        /// <summary>
        /// 选择商品
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item selection applies the same base filter as item entry.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        public override void CompletePriceInfo(List<TODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // All item numbers are priced in two batched calls rather than one call per row.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            var toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            string branchNo = stockNo;
            List<PriceDTO> priceLst = GetSchemePrice(itemNos, toBranchNo, fromBranchNo, curBranchNo); //取方案价
            List<PriceDTO> salePriceLst = getItemPriceBase(itemNos, branchNo, "2");
            // An item with no entry in a price list keeps its current value for that price.
            // Scheme prices use dBranchNo as the receiving branch and branchNo as the issuing
            // branch; sale prices use stockNo.
            items.ForEach(p =>
            {
                var schemePrice = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (schemePrice != null) p.price = schemePrice.price;
                var salePrice = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePrice != null) p.sale_price = salePrice.price;
            });
        }

        /// <summary>
        /// 导入商品获取商品数据来源
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Import applies the same base filter as item entry.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> whereFunc =
                new List<Expression<Func<InnerItemInfo, bool>>>();
            // Every item search built on this list offers only trial items, and bundles are
            // excluded. The two conditions are returned as separate expressions in one list.
            whereFunc.Add(e => e.try_flag == "1"); //非试用商品不能作业
            whereFunc.Add(e => e.combine_sta != "1"); //捆绑商品不能作业
            return whereFunc;

        }
        /// <summary>
        /// 打印
        /// Type:JS 使用JScript打印
        /// Type:Lodop 使用Lodop起个打印，这个方式能打印连续模式与分页打印
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, TOMasterDTO master, List<TODetailDTO> details)
        {
            // Builds the receipt as one HTML table: header lines, a nested two-column item table,
            // then the total, the memo and two signature rows. The finished string replaces
            // printDto.content.
            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, branch_name and d_branch_name are trimmed before encoding, so they must be
            // non-null.
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">发放:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">领用:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // work_date is written as its default string form, or left empty when null.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // 明细
            Decimal real_qty = 0;
            foreach (TODetailDTO d in details)
            {
                sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");
                // item_no and item_name must be non-null. A null real_qty prints as 0 because
                // Convert.ToDecimal turns null into 0.
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                // The rounded values are summed, so the total matches the printed lines. For
                // example, 1.005 and 2.004 print as 1.00 and 2.00 and total 3.00.
                real_qty += Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            sb.Append("</table>");
            //绘制页尾
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + real_qty.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();

        }


        #region 直属单位的开关

         /// <summary>
        /// 省公司对门店调拨需跨区域审批 开关
        /// </summary>
        public bool TransApprArea
        {
            get
            {
                // Read from the setting service on each access. Nothing is cached.
                return _doSetSrv.TransApprArea();
            }
        }

        /// <summary>
        /// 部门门店调拨需总部审批  开关
        /// </summary>
        public bool TransApprHQ
        {
            get
            {
                return _doSetSrv.TransApprHQ();
            }
        }

        /// <summary>
        /// 启用调拨的进出库  开关
        /// </summary>
        public bool GarritixInOut
        {
            get
            {
                return _doSetSrv.GarritixInOut();
            }
        }
        #endregion

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Drops only discontinued items (sale_flag "2"). Unlike GetInValidQueryableItems, it
            // does not look at try_flag or combine_sta.
            items = items.Where(e => e.sale_flag != "2"); 
            return items;
        }

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Loads the items that are discontinued, bundles or not trial items. If there are
            // none, msg is cleared and true is returned.
            List<InnerItemInfo> lst = items.Where(e => e.sale_flag == "2" || e.combine_sta == "1" || e.try_flag != "1").ToList();
            if (lst.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            string strDiscontinued = string.Empty;
            string strCombination = string.Empty;
            string strTryFlag = string.Empty;
            string strDiscontinuedDesc = string.Empty;
            msg = "";
            // Each item lands in exactly one group, tested in the order discontinued, bundle,
            // non-trial, because every branch ends with continue.
            foreach (var item in lst)
            {
                if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(strDiscontinuedDesc))
                    {
                        // A group gets an HTML line break and its heading the first time an item
                        // joins it. After that, item numbers are appended, each followed by a
                        // comma.
                        strDiscontinuedDesc = "<br>已淘汰：";
                    }
                    strDiscontinuedDesc += $"{item.item_no},";
                    continue;
                }
                if (item.combine_sta == "1")
                {
                    if (string.IsNullOrWhiteSpace(strCombination))
                    {
                        strCombination = "<br>捆绑商品：";
                    }
                    strCombination += $"{item.item_no},";
                    continue;
                }
                //当前为商品调拨时，非试用商品禁止开单
                if (item.try_flag != "1")
                {
                    if (string.IsNullOrWhiteSpace(strTryFlag))
                    {
                        strTryFlag = "<br>非试用商品：";
                    }
                    strTryFlag += $"{item.item_no},";
                    continue;
                }
            }
            if (!string.IsNullOrWhiteSpace(strCombination))
            {
                // The trailing comma is cut and a full stop appended. Groups appear in msg as
                // bundles, then non-trial items, then discontinued items. Example: bundle B1 with
                // discontinued D1 and D2 yields the bundle heading with B1, followed by the
                // discontinued heading with D1,D2.
                strCombination = strCombination.Substring(0, strCombination.Length - 1);
                msg += $"{strCombination}。";
            }
            if (!string.IsNullOrWhiteSpace(strDiscontinued))
            {
                strDiscontinued = strDiscontinued.Substring(0, strDiscontinued.Length - 1);
                msg += $"{strDiscontinued}。";
            }
            if (!string.IsNullOrWhiteSpace(strTryFlag))
            {
                strTryFlag = strTryFlag.Substring(0, strTryFlag.Length - 1);
                msg += $"{strTryFlag}。";
            }
            if (!string.IsNullOrWhiteSpace(strDiscontinuedDesc))
            {
                strDiscontinuedDesc = strDiscontinuedDesc.Substring(0, strDiscontinuedDesc.Length - 1);
                msg += $"{strDiscontinuedDesc}。";
            }
            // Returns true in every case, so invalid items are reported only through msg.
            return true;
        }

        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is assigned on every path. A null items list is treated as empty.
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> tmpItems = items ?? new List<InnerItemInfo>();
            if (tmpItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // A single match gets a message naming its specific failure. The stock-or-bundle check
            // runs first.
            if (tmpItems.Count == 1)
            {
                var item = tmpItems.First();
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
            // Keeps items that are not discontinued and are stock-managed or bundles. Three
            // matches with one discontinued, one neither stock-managed nor a bundle and one
            // stock-managed return 1.
            validItems = tmpItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            // The count of valid items is returned, and 0 always comes with msg set.
            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Because item_stock must be "1", in effect this keeps items that are not discontinued
            // and are stock-managed. A bundle without stock management is dropped here, while
            // ValidateItems accepts it.
            List<InnerItemInfo> result = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return result;
        }

        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Checks run in the order status, stock-or-bundle, discontinued. The first failure
            // sets msg and returns false.
            if (item.status != "1")
            {
                msg = $"商品【{item.item_no}】不允许采购！";
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = $"商品【{item.item_no}】不管理库存并且非捆绑商品，禁止发生采购业务！";
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = $"商品【{item.item_no}】已淘汰，禁止发生任何业务！";
                return false;
            }
            return true;
        }

        #region 将InnerItemInfo转换为对应的DTO

        protected override List<TOItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection is part of the query and runs when ToList executes, so it must stay
            // translatable by the query provider.
            IQueryable<TOItemDTO> q = items.Select(item => new TOItemDTO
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
                stock_qty=item.stock_qty,

            });
            return q.ToList();
        }

        protected override TOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
           // price takes the completed scheme price and cost_price the average cost. spec and tax
           // come from the purchase fields.
           var r = new TOItemDTO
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
                stock_qty=item.stock_qty
            };
            return r;
        }

        protected override List<TODetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Projected in the query like the item version, with quantities and amounts fixed at 0
            // and an empty memo.
            IQueryable<TODetailDTO> q = items.Select(item => new TODetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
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
            });
            return q.ToList();
        }

        protected override TODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // A new row starts with zero quantities, zero amounts and an empty memo, and takes its
            // prices from the item.
            var d = new TODetailDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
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
            return d;
        }

        protected override void RefreshScanDetailDTO(TODetailDTO d)
        {
            // A spec of 0 or null is replaced by 1 to avoid dividing by zero. Example: real_qty
            // 24, spec 12, price 5, sale_price 8 and tax 0.13 give large_qty 2, sub_amt 120 and
            // sale_total 192.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(1) == 0 ? 1 : d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // Extracts the tax contained in a tax-inclusive sub_amt. With sub_amt 120 and tax 0.13
            // this gives 120 × 0.13 / 1.13 ≈ 13.81.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var dSaleTotal = d.sale_total.GetValueOrDefault(0);
            // avg_rate is the margin as a share of sale_total, and a zero sale_total is divided by
            // 1 instead. Example: (192 − 120) / 192 = 0.375.
            d.avg_rate= ( dSaleTotal - d.sub_amt.GetValueOrDefault(0)) / (dSaleTotal == 0 ? 1 : dSaleTotal); 
        }


        protected override void RefreshItemDTO(TOItemDTO d)
        {
            // Applies the same line formulas as RefreshScanDetailDTO to an item DTO.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(1) == 0 ? 1 : d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var dSaleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (dSaleTotal - d.sub_amt.GetValueOrDefault(0)) / (dSaleTotal == 0 ? 1 : dSaleTotal);
        }


        protected override void RefreshImportDetailDTO(TODetailDTO d)
        {
            // Applies the same line formulas after a row is imported without column mappings.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(1) == 0 ? 1 : d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var dSaleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (dSaleTotal - d.sub_amt.GetValueOrDefault(0)) / (dSaleTotal == 0 ? 1 : dSaleTotal);
        }

        protected override void RefreshImportDetailDTO(TODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only the destinations real_qty, price, item_barcode, produce_date and valid_date are
            // read from the row. Any other mapping is ignored.
            foreach (ImportColumnMap col in columnMaps)
            {
                switch (col.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[col.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[col.source]);
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[col.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[col.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[col.source]);
                        break;
                    default:
                        break;
                }
            }
            // After the mapped values are applied, the line amounts are recalculated from the
            // imported real_qty and price using the same formulas as above.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(1) == 0 ? 1 : d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var dSaleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (dSaleTotal - d.sub_amt.GetValueOrDefault(0)) / (dSaleTotal == 0 ? 1 : dSaleTotal);
        }
        #endregion

        /// <summary>
        /// 获取当前分店试销库
        /// </summary>
        /// <param name="logingBranch"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="currentOperId"></param>
        /// <returns></returns>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            // Looks up branches through CommonAppService with fixed filter arguments.
            EVMETOR.ESHOP5.Application.Common.CommonAppService service = new EVMETOR.ESHOP5.Application.Common.CommonAppService();
            int total;
            List<BranchDTO> branchs = service.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty,
             null, null, out total, currentOperId);
            // Returns the first branch found, or an empty BranchDTO rather than null.
            if (branchs.Count > 0) return branchs[0];
            else return new BranchDTO();
        }

        //发放组织机构分店名称和ID  
        public List<BranchDTO> GetFromBranches(string clsNo, string loginBranchNo, string loginTradeType, string branchHeader, string tradeType, string filterTradeType, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, bool isArea = false, string curAreaNo = null)
        {
            // query and clsNo are trimmed without a null check, so both must be non-null. A null
            // curAreaNo is turned into an empty string, which skips the area filter.
            if (string.IsNullOrEmpty(curAreaNo)) curAreaNo = string.Empty;
            // This value is always overwritten by the count below.
            total = 1;
            // Closed branches (IsClose "1") are never returned.
            var q = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // The text search matches the trimmed query anywhere in the branch number or name.
                q = q.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // clsNo restricts results to branches whose class number starts with it.
                q = q.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && (!string.IsNullOrEmpty(curAreaNo)))  //区域控制时，区域分中心只能发出到区域为自己的门店或部室
            {
                // Keeps branches whose class number begins with the area number. For example, area
                // "01" keeps class numbers starting with "01".
                q = q.Where(e => e.branch_clsno.Substring(0, curAreaNo.Trim().Length) == curAreaNo.Trim());
            }

            // With loginTradeType "1" only branches whose header is the login branch are listed.
            // Otherwise the header must be "0000".
            if (loginTradeType == "1")
            {
                q = q.Where(e => e.branch_header == loginBranchNo.Trim());
            }
            else
            {
                q = q.Where(t => t.branch_header == "0000");
            }



            //商品调拨的发放对象包含
            if (!string.IsNullOrEmpty(tradeType))
            {

                // A "|"-separated list such as "A|B" keeps only branches whose trade_type is A or
                // B.
                var arr = tradeType.Split('|').ToList();
                q = q.Where(s => arr.Contains(s.trade_type));
            }
            //商品调拨的发放对象不包含
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                // The same separator format excludes the listed trade types.
                var arr = filterTradeType.Split('|').ToList();
                q = q.Where(s => !arr.Contains(s.trade_type));
            }

            // total counts the filtered branches before paging and before the join below.
            total = q.Count();
            List<BranchDTO> result = new List<BranchDTO>();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based and paging applies only when both values are given. Page 2
                // of size 20 skips 20 rows and takes 20, and the branch_no ordering is applied
                // only in this case.
                q = q.OrderBy(i => i.branch_no).Skip((pageSize.Value) * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            // Left join to branches whose apply_branch_no names this branch. A branch with no such
            // entry gets null apply fields, and one named by two branches appears twice.
            result = (from t in q
                      join l1 in Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" &&
                      s.apply_branch_no != null)
                        on t.branch_no equals l1.apply_branch_no into h1
                      from l1 in h1.DefaultIfEmpty()
                      select new BranchDTO()
                      {
                          id = t.branch_no,
                          name = t.branch_name,
                          man = t.branch_man,
                          tel = t.branch_tel,
                          apply_branch_no = l1.branch_no,
                          apply_branch_name = l1.branch_name
                      }).ToList();



            return result;
        }
        /// <summary>
        /// Uses the same filters as GetFromBranches, with id matched in the branch number instead of
        /// the text search and without paging, so the two should change together. id and clsNo
        /// must be non-null.
        /// </summary>
        public List<BranchDTO> GetFromBranchById(string id, string loginBranchNo, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string currentOperId, bool IsAreaLogin = false, string CurrentAreaNo = null)
        {
            // A null CurrentAreaNo becomes empty, which skips the area filter.
            if (string.IsNullOrEmpty(CurrentAreaNo)) CurrentAreaNo = string.Empty;


            CommonAppService service = new CommonAppService();


            // Contains matches id anywhere in branch_no, so "01" also finds "0012". Closed
            // branches are excluded.
            var q = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                q = q.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (IsAreaLogin && (!string.IsNullOrEmpty(CurrentAreaNo)))  //区域控制时，区域分中心只能发出到区域为自己的门店或部室
            {
                // Same area prefix rule as GetFromBranches.
                q = q.Where(e => e.branch_clsno.Substring(0, CurrentAreaNo.Trim().Length) == CurrentAreaNo.Trim());
            }

            // Same header rule as GetFromBranches: the login branch for trade type "1", otherwise
            // "0000".
            if (loginTradeType == "1")
            {
                q = q.Where(e => e.branch_header == loginBranchNo.Trim());
            }
            else
            {
                q = q.Where(t => t.branch_header == "0000");
            }




            //商品调拨的发放对象包含
            if (!string.IsNullOrEmpty(tradeType))
            {
                // "|"-separated trade types to include, as in GetFromBranches.
                var arr = tradeType.Split('|').ToList();
                q = q.Where(s => arr.Contains(s.trade_type));
            }
            //商品调拨的发放对象不包含
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                // "|"-separated trade types to exclude.
                var arr = filterTradeType.Split('|').ToList();
                q = q.Where(s => !arr.Contains(s.trade_type));
            }

            List<BranchDTO> result = new List<BranchDTO>();
            // Left join to branches that name this one in apply_branch_no. Unmatched branches get
            // null apply fields.
            result = (from t in q
                      join l1 in
                          Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null)

                          on t.branch_no equals l1.apply_branch_no into h1
                      from l1 in h1.DefaultIfEmpty()
                      select new BranchDTO()
                      {
                          id = t.branch_no,
                          name = t.branch_name,
                          man = t.branch_man,
                          tel = t.branch_tel,
                          apply_branch_no = l1.branch_no,
                          apply_branch_name = l1.branch_name
                      }).ToList();
            return result;
        }
    }
}
