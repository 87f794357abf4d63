/*
 * Implements the TA-sheet hooks of a generic business-sheet base class. It maps DTOs to
 * t_im_sheet_master and t_im_sheet_detail entities for new, update, approve and stop saves, names
 * the columns each of those writes, and copies stored values back into the reply DTOs. Before
 * approval, detail rows with a zero quantity are deleted through a second update save. Item
 * lookups share one filter and a set of validation checks, and scanned, selected or imported rows
 * are priced, converted and recalculated with one quantity-and-amount formula. When the login
 * branch is "0000", an approved sheet can also receive an agree flag, saved inside a database
 * transaction.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Transactions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Data;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 退单应用服务实现类
    /// </summary>
    public class TAAppService : BaseBusinessAppService<TAMasterDTO, TADetailDTO, TAOrderDTO, TAItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Created with the object: _doSetSrv and _taSetSrv answer GarritixInOut and TransApprHQ,
        /// and _sheetNoSrv numbers new sheets in CreateNewMaster.
        /// </summary>
        private IDOSetting _doSetSrv = new DOSetting();
        private ITASetting _taSetSrv = new TASetting();
        private ISheetNoService _sheetNoSrv = new SheetNoService();

        /// <summary>
        /// 构造函数
        /// </summary>
        public TAAppService()
            : base(new TAValidator())
        { }

        /// <summary>
        /// Casts the base SheetValidator on each read; this works only while the validator passed
        /// to the base constructor implements ITAValidator, and otherwise throws
        /// InvalidCastException.
        /// </summary>
        protected virtual ITAValidator Validator
        {
            get
            {
                return (ITAValidator)this.SheetValidator;
            }
        }

        #region 保存

        /// <summary>
        /// Returns null for a null dto. oper_id is taken from the operId parameter while the other
        /// client fields come from the DTO; the fields set after the initializer fix the new
        /// sheet's starting state: unapproved, both extra approval flags "0", order status Not,
        /// db_no "-" and trans_no "TA".
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_im_sheet_master model = new t_im_sheet_master()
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

            };

            // The number is requested with the branchNo argument, which is also stored as
            // branch_flag.
            model.sheet_no = _sheetNoSrv.GetSheetNo("TA", branchNo);//模型的对象值
            model.branch_flag = branchNo;
            model.approve_flag = ApproveFlag.NotApproved;
            model.other_appr_flag = "0";
            model.area_appr_flag = "0";
            model.order_status = OrderStatus.Not;
            model.db_no = "-";
            model.trans_no = "TA";//单据类型 退单TA
            return model;
        }

        /// <summary>
        /// dto must not be null, since there is no guard. approve_flag and order_status are reset
        /// on the entity, but GetMasterUpdateProperties decides which of these columns reach the
        /// database.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master model = new t_im_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,//供应商
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
            };


            return model;
        }

        /// <summary>
        /// Copies the generated sheet number, time stamp, sheet_amt and print_num from the saved
        /// entity into the reply, together with the saving operator's id and name.
        /// </summary>
        protected override void DealNewReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an update only the modifier name and time stamp change in the reply.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Each row gets the sheetNo passed in; order_qty is always 0 and the DTO's price is stored
        /// as valid_price, while the other columns copy same-named DTO fields.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TADetailDTO dto)
        {
            t_im_sheet_detail model = new t_im_sheet_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                sale_price = dto.sale_price,
                memo = dto.memo,
                order_qty = 0,
                real_qty = dto.real_qty,
                sheet_no = sheetNo,
                item_barcode = dto.item_barcode,
                produce_date = dto.produce_date,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_date = dto.valid_date,
                valid_price = dto.price
            };

            return model;
        }

        /// <summary>
        /// These are the master columns handed to the base class for an update save. Columns set in
        /// CreateUpdateMaster but missing here are not written.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> t = new List<Expression<Func<t_im_sheet_master, object>>>();

            t.Add(x => x.branch_no);
            t.Add(x => x.d_branch_no);
            t.Add(x => x.memo);
            t.Add(x => x.order_man);//制单人
            t.Add(x => x.sheet_amt);
            t.Add(x => x.supcust_no);
            t.Add(x => x.pay_date);
            t.Add(x => x.work_date);
            t.Add(x => x.sheet_amt);
            t.Add(x => x.voucher_no);
            t.Add(x => x.sale_way);
            return t;
        }

        /// <summary>
        /// These are the detail columns written for updated rows. flow_id, row_id and item_barcode,
        /// which CreateDetail fills, are not among them.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_detail, object>>> t = new List<Expression<Func<t_im_sheet_detail, object>>>();

            t.Add(x => x.item_no);
            t.Add(x => x.large_qty);
            t.Add(x => x.memo);
            t.Add(x => x.order_qty);
            t.Add(x => x.orgi_price);
            t.Add(x => x.produce_date);
            t.Add(x => x.real_qty);
            t.Add(x => x.sale_price);
            t.Add(x => x.sheet_no);
            t.Add(x => x.sub_amt);
            t.Add(x => x.valid_date);
            t.Add(x => x.tax);
            t.Add(x => x.valid_price);
            return t;
        }

        /// <summary>
        /// Adds nothing to the base step; the override only forwards its arguments.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(
            t_im_sheet_master master,
            List<t_im_sheet_detail> details,
            List<t_im_sheet_detail> addedDetails,
            List<t_im_sheet_detail> deletedDetails,
            List<t_im_sheet_detail> updatedDetails,
            string operId,
            string branchNo,
            ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        #endregion

        #region 审核

        /// <summary>
        /// Returns null for a null dto. Marks the sheet approved, with the caller as confirm_man
        /// and the server clock as work_date.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_im_sheet_master master = new t_im_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                supcust_no = dto.sup_no,//供应商
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,

                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
            };

            return master;
        }

        /// <summary>
        /// isApproved is set to true without reading the entity's flag; confirm_man and its display
        /// name come from the parameters.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Approval writes only approve_flag, confirm_man and work_date; the other fields that
        /// CreateApproveMaster copies are not in this list.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> t = new List<Expression<Func<t_im_sheet_master, object>>>();
            t.Add(x => x.approve_flag);
            t.Add(x => x.confirm_man);
            t.Add(x => x.work_date);
            return t;
        }

        /// <summary>
        /// Runs before approval. Rows whose real_qty is exactly 0 are removed and deleted through
        /// an update save, and only then does the base check run. Any exception becomes err and the
        /// method returns false, so approval stops.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //处理需要删除的明细
                List<t_im_sheet_detail> deletedDetails = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();
                if (deletedDetails != null && deletedDetails.Count > 0)
                {
                    foreach (var deletedDetail in deletedDetails)
                    {
                        details.Remove(deletedDetail);
                    }
                    // If every row had quantity 0, approval stops here before anything is written.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The validator sees the remaining rows and the deleted list; the lists of
                    // added and edited rows are passed as null.
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, deletedDetails, ref err, null))
                    {
                        return false;
                    }
                    // Writes the deletions through the normal update path with the master as
                    // passed; a false result stops approval with err as returned.
                    if (!SaveUpdate(master, details, null, deletedDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                //保存成功，触发后续动作
                return base.BeforeApprove(master, details, operId, branchNo, ref err);//validate

            }
            catch (Exception e)
            {
                // Any exception, including one from the validator or the save, is reported through
                // its message instead of being rethrown.
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Forwards to the base step unchanged.
        /// </summary>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            return new t_im_sheet_master()
            {
                voucher_no = master.sheet_no,
            };
        }
        #endregion

        #region 停止单据

        /// <summary>
        /// Returns null for a null dto. The sheet is marked with order_status "5"; the other fields
        /// travel on the entity.
        /// </summary>
        protected override t_im_sheet_master CreateStopMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_im_sheet_master master = new t_im_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                order_status = "5",
                supcust_no = dto.sup_no,//供应商
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
            };

            return master;
        }

        /// <summary>
        /// Stopping writes order_status alone.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterStopProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> t = new List<Expression<Func<t_im_sheet_master, object>>>();
            t.Add(x => x.order_status);
            return t;
        }

        /// <summary>
        /// Marks the reply as stopped, records the caller as modifier and takes time_stamp from the
        /// entity.
        /// </summary>
        protected override void DealStopReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        #endregion

        /// <summary>
        /// 退货Master转DTO（盘点平台使用）
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override TAMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            // isApproved is true only when approve_flag is exactly "1". AgreeOrDisagreeSheet
            // builds its approval check from this mapping.
            TAMasterDTO dto = new TAMasterDTO()
            {
                sheet_no = master.sheet_no,
                d_branch_no = master.d_branch_no,
                branch_no = master.branch_no,
                branch_flag = master.branch_flag,
                isApproved = master.approve_flag == "1",
                other_appr_flag = master.other_appr_flag,
                area_appr_flag = master.area_appr_flag
            };
            return dto;
        }

        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Reads every detail row carrying the given sheet number through the repository; the
            // query runs at ToList.
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // As in CompletePriceInfo, the "dBranchNo" key feeds toBranchNo and "branchNo" feeds
            // fromBranchNo. A missing key gives an empty string.
            var toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // The sale price is looked up for the login branch rather than for a stock number.
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceLst = GetSchemePrice(new List<string>() { obj.item_no }, toBranchNo, fromBranchNo, loginBranchNo);
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceLst2 = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            // Each price is assigned only when its list has entries, and then the first entry is
            // taken; otherwise the field keeps its value.
            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }
            if (priceLst2.Any())
            {
                obj.sale_price = priceLst2.First().price;
            }

        }

        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {

            // stock_qty is read for the branch in the branchNo key and other_stock for the
            // fromBranchNo key; a missing key passes an empty branch number.
            var toBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, toBranchNo);//当前门店库存
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);//退往门店库存

        }

        /// <summary>
        /// 获取零售价
        /// </summary>
        /// <param name="toBranchNo"></param>
        /// <param name="fromBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<String, dynamic> queryParams, List<String> itemNos)
        {
            // The dictionary holds dynamic values, so this assignment converts at run time. A
            // missing key throws KeyNotFoundException, and a non-string value fails in the runtime
            // binder.
            string loginBranchNo = queryParams["loginBranchNo"];
            //批发价方案，需要录入门店的方案登录员
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceLst = GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);

            return priceLst;
        }
        /// <summary>
        /// 获得表尾汇总信息
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<TADetailDTO> GetFooterDTO(List<TADetailDTO> details)
        {
            List<TADetailDTO> FooterDtoLst = new List<TADetailDTO>();
            TADetailDTO footer = null;

            //表尾，合计大包货总数、合计实际货总数、合计金额
            if (details != null && details.Count > 0)
            {
                // Null amounts count as 0: real_qty 3, null and 2 give a footer real_qty of 5.
                // pur_counts sums sub_amt and counts4 sums sale_total.
                decimal large_qty_counts = 0;
                decimal real_qty_counts = 0;
                decimal pur_counts = 0;
                decimal counts4 = 0;
                decimal tax_amt_counts = 0;
                foreach (TADetailDTO temp in details)
                {
                    large_qty_counts += temp.large_qty.GetValueOrDefault(0m);
                    real_qty_counts += temp.real_qty.GetValueOrDefault(0m);
                    pur_counts += temp.sub_amt.GetValueOrDefault(0m);
                    counts4 += temp.sale_total.GetValueOrDefault(0m);
                    tax_amt_counts += temp.tax_amt.GetValueOrDefault(0m);
                }
                footer = new TADetailDTO();
                footer.item_no = "合计";
                footer.large_qty = large_qty_counts;
                footer.real_qty = real_qty_counts;
                footer.sub_amt = pur_counts;
                footer.sale_total = counts4;
                footer.tax_amt = tax_amt_counts;

                FooterDtoLst.Add(footer);
            }
            // A null or empty details list still yields one row with only item_no "合计" set, so the
            // result always has exactly one element.
            if (FooterDtoLst.Count == 0)
            {
                footer = new TADetailDTO();
                footer.item_no = "合计";
                FooterDtoLst.Add(footer);
            }
            return FooterDtoLst;
        }

        /// <summary>
        /// All four where-expression hooks return CreateBaseWhereExpr, so single-item entry,
        /// scanning, selection and import see the same item filter.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// The dBranchNo value is the second GetSchemePrice argument and branchNo the third, with
        /// curBranchNo as the login branch; the sale price is looked up by stockNo. Prices are
        /// written only when found, and then the first entry is taken.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo,
            Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceLst = GetSchemePrice(new List<string>() { item.item_no }, toBranchNo, fromBranchNo, curBranchNo);
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> priceLst2 = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.scheme_price = priceLst.First().price;
            }
            if (priceLst2.Any())
            {
                item.sale_price = priceLst2.First().price;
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
        /// An item with no entry in a price list keeps its current value for that price.
        /// </summary>
        public override void CompletePriceInfo(List<TADetailDTO> items, string stockNo,
            Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            var toBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // Two lookups serve all rows at once, and each row is matched by item_no below; if a
            // list holds several entries for one item, the first wins.
            var priceLst = GetSchemePrice(itemNos, toBranchNo, fromBranchNo, curBranchNo);
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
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

        /// <summary>
        /// Returns two predicates for the base class to apply: try_flag must be "1" and combine_sta
        /// must not be "1". A filter added here reaches every hook that calls this method.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> exprs = new List<Expression<Func<InnerItemInfo, bool>>>();
            //只取试用商品
            exprs.Add(t => t.try_flag == "1");
            //排除捆绑商品子商品
            exprs.Add(t => t.combine_sta != "1");

            return exprs;
        }

        #region 导入

        /// <summary>
        /// Renders the sheet as an HTML table into printDto.content. printDto's width, font size,
        /// title height and title are inserted as given, while sheet and item text goes through
        /// WebUtility.HtmlEncode.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, TAMasterDTO master, List<TADetailDTO> details)
        {
            StringBuilder strHtml = new StringBuilder();
            strHtml.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            strHtml.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // Trim is called on sheet_no, branch_name and d_branch_name, and on each item_no and
            // item_name below, so all of these must be non-null.
            strHtml.Append("<tr><td  colspan=\"2\">No:" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\">正品仓:" + System.Net.WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\">试用仓:" + System.Net.WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // A null work_date prints as nothing after the label.
            strHtml.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\">");
            strHtml.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            strHtml.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // amt sums real_qty, each row first rounded to 2 places with Math.Round's default
            // to-even rule: 1.005 and 2.125 print as 1.00 and 2.12 and total 3.12. A null real_qty
            // converts to 0.
            decimal amt = 0;
            foreach (var detail in details)
            {
                strHtml.Append("<tr><td colspan=\"2\">" + System.Net.WebUtility.HtmlEncode(detail.item_no.Trim()) + "/</td></tr>");
                strHtml.Append("<tr><td>" + System.Net.WebUtility.HtmlEncode(detail.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim() + "</td></tr>");
                amt += Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }
            strHtml.Append("</table>");
            strHtml.Append("</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            strHtml.Append("<tr><td>合计:</td><td align=\"right\">" + amt.ToString() + "&nbsp;</td></tr>");
            strHtml.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            strHtml.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            strHtml.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            strHtml.Append("</table>");
            printDto.content = strHtml.ToString();
        }

        #region 单据区域属性

        /// <summary>
        /// 调拨单区域属性
        /// </summary>
        public Boolean TransApprArea
        {
            // Always false; no setting is consulted.
            get
            {

                return false;
            }
        }

        /// <summary>
        /// 调拨单区域属性 从数据库读取
        /// </summary>
        public Boolean TransApprHQ
        {
            get
            {

                // Read from the settings service on every call; nothing is cached here.
                return _taSetSrv.SaleToTryApprHQ();
            }
        }

        /// <summary>
        /// 出入库方式
        /// </summary>
        public Boolean GarritixInOut
        {
            get
            {
                // Delegates to _doSetSrv on every read.
                return _doSetSrv.GarritixInOut();
            }
        }
        #endregion

        /// <summary>
        /// 获取有效状态的查询结果集（导入时使用），重新实现父类虚函数，增加排除无效商品条件
        /// </summary>
        /// <param name="items">查询结果集</param>
        /// <returns>有效的查询结果集</returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Adds the sale_flag condition to the query without running it, so the caller's query
            // executes later with this filter included.
            items = items.Where(e => e.sale_flag != "2");

            return items;
        }

        /// <summary>
        /// 判断是否有无效的商品（不符合条件），如果有把符合条件的商品以字符串形式返回
        /// </summary>
        /// <param name="items">待更正的商品数据</param>
        /// <param name="msg">消息字符串</param>
        /// <returns>true/false</returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Selects items with sale_flag "2", with combine_sta "1", or with try_flag other than
            // "1", and lists them by reason in msg. Both paths return true. msg is empty exactly
            // when no such item exists, because every selected item falls into one of the reported
            // groups.
            items = items.Where(e =>(e.sale_flag == "2" || (e.combine_sta == "1") || e.try_flag != "1"));
            List<InnerItemInfo> innerItemList = items.ToList();
            if (innerItemList.Count <= 0)
            {
                msg = "";
                return true;
            }
            string strcombine = "";
            string strNotStock = "";
            string strTry = "";
            string strStop = "";
            msg = "";
            foreach (InnerItemInfo item in innerItemList)
            {
                // An item with sale_flag "2" is listed only under that heading, even if it is also
                // a combine or non-try item.
                if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(strStop))
                    {
                        strStop = "<br>已淘汰：";
                    }
                    strStop += string.Format("{0},", item.item_no);
                    continue;
                }
                // combine_sta "1" takes priority over try_flag, so an item matching both appears
                // once, in the combine group.
                if (item.combine_sta == "1")
                {
                    if (string.IsNullOrWhiteSpace(strcombine))
                    {
                        strcombine = "<br>捆绑商品：";
                    }
                    strcombine += string.Format("{0},", item.item_no);
                }
                else if (item.try_flag != "1")
                {
                    if (string.IsNullOrWhiteSpace(strTry))
                    {
                        strTry = "<br>非试用商品：";
                    }
                    strTry += string.Format("{0},", item.item_no);
                }
            }
            // Groups are appended in a fixed order: combine, then non-try, then sale_flag "2".
            // Each group has its trailing comma cut and "。" added. Example: A with sale_flag "2",
            // B with combine_sta "1" and C with try_flag "0" give
            // "<br>捆绑商品：B。<br>非试用商品：C。<br>已淘汰：A。".
            if (!string.IsNullOrWhiteSpace(strcombine))
            {
                strcombine = strcombine.Substring(0, strcombine.Length - 1);
                msg += strcombine;
                msg += "。";
            }
            if (!string.IsNullOrWhiteSpace(strNotStock))
            {
                strNotStock = strNotStock.Substring(0, strNotStock.Length - 1);
                msg += strNotStock;
                msg += "。";
            }

            if (!string.IsNullOrWhiteSpace(strTry))
            {
                strTry = strTry.Substring(0, strTry.Length - 1);
                msg += strTry;
                msg += "。";
            }
            if (!string.IsNullOrWhiteSpace(strStop))
            {
                strStop = strStop.Substring(0, strStop.Length - 1);
                msg += strStop;
                msg += "。";
            }

            return true;
        }
        /// <summary>
        /// Returns the count of usable items and sets msg whenever it returns 0. A single match
        /// reports its own reason. Several matches are judged only by the filter below, so two
        /// matches that both have sale_flag "2" give the general message.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            var innerItems = items ?? new List<InnerItemInfo>();
            var count = innerItems.Count;
            if (count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (count == 1)
            {
                // The stock check runs before the sale_flag check, so an item failing both gets
                // the stock message.
                var item = innerItems.First();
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

            // Keeps items whose sale_flag is not "2" and that have item_stock "1" or combine_sta
            // "1".
            validItems = innerItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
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
        /// 获取有效状态的查询结果集，重新实现父类虚函数，增加排除无效商品条件
        /// </summary>
        /// <param name="items">查询结果集</param>
        /// <returns>有效的查询结果集</returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps items with a sale_flag other than "2" and item_stock "1"; because item_stock
            // "1" is already required, combine_sta never changes the result.
            items = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return items;
        }

        /// <summary>
        /// The first failing check sets msg, in this order: status must be "1", then item_stock "1"
        /// or combine_sta "1" is needed, then sale_flag "3" and "2" are rejected. An item with
        /// status "0" and sale_flag "2" gets only the status message.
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

        /// <summary>
        /// Projects inside the query, so the mapping runs when ToList executes it. Unlike the
        /// single-item overload, it leaves item_price and product_area unset.
        /// </summary>
        protected override List<TAItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var query = from item in items
                        select new TAItemDTO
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
                            stock_qty=item.stock_qty,
                        };
            return query.ToList();
        }
        /// <summary>
        /// Maps one item; price and cost_price come from scheme_price and avg_cost, so they show
        /// whatever CompletePriceInfo last wrote into the item.
        /// </summary>
        protected override TAItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TAItemDTO dto = new TAItemDTO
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
                product_area=item.product_area,
                stock_qty=item.stock_qty,
            };
            return dto;
        }


        /// <summary>
        /// Projects one row per item, with all quantities and amounts starting at 0; stock_type and
        /// product_area are not mapped in this overload.
        /// </summary>
        protected override List<TADetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var query = from item in items
                        select new TADetailDTO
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
                sale_price = item.sale_price,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
            };
            return query.ToList();
        }
        /// <summary>
        /// Builds one row with quantities and amounts at 0 and an empty memo, so the row totals
        /// nothing until real_qty is set and a Refresh method recalculates it.
        /// </summary>
        protected override TADetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            TADetailDTO dto = new TADetailDTO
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
            return dto;
        }

        #region 重新计算表身金额

        /// <summary>
        /// Example: real_qty 24, spec 12, price 5, sale_price 8 and tax 0.13 give large_qty 2,
        /// sub_amt 120, sale_total 192, tax_amt 120×0.13/1.13 ≈ 13.8053 (not rounded) and avg_rate
        /// (192−120)/192 = 0.375. A null or zero spec counts as 1.
        /// </summary>
        protected override void RefreshScanDetailDTO(TADetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(1) == 0 ? 1 : d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // tax is treated as a rate already contained in sub_amt; a null tax counts as 0 and
            // gives tax_amt 0.
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var saleTotal = d.sale_total.GetValueOrDefault(0);
            // When sale_total is 0, the divisor becomes 1 and avg_rate equals minus sub_amt: price
            // 5, sale_price 0 and real_qty 2 give avg_rate −10.
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }
        /// <summary>
        /// Same recalculation as RefreshScanDetailDTO, applied to the item reply.
        /// </summary>
        protected override void RefreshItemDTO(TAItemDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(1) == 0 ? 1 : d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var saleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }
        /// <summary>
        /// Same recalculation as RefreshScanDetailDTO, for import rows without column data.
        /// </summary>
        protected override void RefreshImportDetailDTO(TADetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(1) == 0 ? 1 : d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var saleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }
        /// <summary>
        /// Copies the mapped import columns onto the row first and recalculates afterwards, so an
        /// imported real_qty and price feed large_qty and the amounts. A map whose dest is none of
        /// the five handled names is ignored, and a later map for the same dest overwrites an
        /// earlier one.
        /// </summary>
        protected override void RefreshImportDetailDTO(TADetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        d.real_qty = importData[map.source].TryDec();
                        break;
                    case "price":
                        d.price = importData[map.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[map.source].TryStr();
                        break;
                    case "produce_date":
                        d.produce_date = importData[map.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[map.source].TryDateTime();
                        break;
                    default:
                        break;
                }
            }

            // From here the formula matches RefreshScanDetailDTO.
            d.large_qty = d.real_qty.GetValueOrDefault(0) / (d.spec.GetValueOrDefault(1) == 0 ? 1 : d.spec.GetValueOrDefault(1));
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.sale_total = d.sale_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
            var saleTotal = d.sale_total.GetValueOrDefault(0);
            d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault(0)) / (saleTotal == 0 ? 1 : saleTotal);
        }

        #endregion

        #endregion

        /// <summary>
        /// 获取当前门店店的后的DTO
        /// </summary>
        /// <param name="logingBranch"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="currentOperId"></param>
        /// <returns></returns>
        public virtual BranchDTO GetCurrentTryStock(String logingBranch, String loginTradeType, Boolean isArea, String areaNo, String currentOperId)
        {
            // Creates a CommonAppService per call and queries branches with fixed filter
            // arguments; the first branch found is returned, and otherwise an empty BranchDTO
            // rather than null.
            var commonService = new EVMETOR.ESHOP5.Application.Common.CommonAppService();
            int rowCount;
            var stocks = commonService.QueryBranches(
                logingBranch,
                loginTradeType,
                isArea,
                areaNo,
                string.Empty,
                "6",
                string.Empty,
                string.Empty,
                null,
                null,
                out rowCount,
                currentOperId);
            if (stocks.Count > 0) return stocks[0];
            else return new BranchDTO();
        }
        /// <summary>
        /// 给单据打上同意与不同意的标记
        /// </summary>
        public TAMasterDTO AgreeOrDisagreeSheet(string loginBranchNo, string operId, String operName,
            TAMasterDTO mstDTO, Boolean isAreaOper, ref string error)
        {
            // mstDTO, operId and loginBranchNo are required; a null value, or an empty string for
            // the two ids, throws ArgumentNullException before any lookup.
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(loginBranchNo))
                throw new ArgumentNullException("loginBranchNo");
            // Only login branch "0000" can set the flags; any other branch gets null with error
            // left untouched.
            if ("0000".Equals(loginBranchNo))
            {
                //一些必要的校验
                var master = Repository.t_im_sheet_master.SingleOrDefault(t => t.sheet_no == mstDTO.sheet_no);
                // The approval check reads the approve flag from the stored row.
                if (!ValidateBeforeAgree(master == null ? mstDTO : GetMasterDTO(master), ref error))
                {
                    return null;
                }

                // With garritixAgreeEnable true and areaAgreeEnable false as set here, the
                // combined check below is skipped and only the non-area branch writes any column.
                Boolean garritixAgreeEnable = true;
                Boolean areaAgreeEnable = false;
                if (garritixAgreeEnable && areaAgreeEnable)
                {
                    if (!isAreaOper)
                    {//如果是总部审核
                        if (master.area_appr_flag != "1")
                        {
                            error = "请先进行区域经理审批，总部才可以审批！";
                            return null;
                        }
                    }
                }

                // For an area operator nothing is written while areaAgreeEnable is false, yet
                // SaveChanges still runs and the reply is still filled.
                if (isAreaOper)
                {
                    if (areaAgreeEnable)
                    {
                        master.area_appr_flag = mstDTO.area_appr_flag;
                        master.area_appr_date = DateTime.Now;
                        master.area_appr_man = operId;
                    }

                }
                else
                {
                    // A non-area operator copies other_appr_flag from the DTO and stamps the
                    // server time and their own id.
                    if (garritixAgreeEnable)
                    {
                        master.other_appr_flag = mstDTO.other_appr_flag;
                        master.other_appr_date = DateTime.Now;
                        master.other_appr_man = operId;
                    }

                }

                // The save is wrapped in an explicit transaction, which is always disposed in the
                // finally block.
                var transaction = Repository.Database.BeginTransaction();
                try
                {
                    Repository.SaveChanges();
                    transaction.Commit();
                }
                catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                {
                    // A concurrency conflict rolls back and asks the user to reopen the sheet
                    // instead of overwriting the other change.
                    transaction.Rollback();
                    error = "此单据已被其它用户修改，请重新打开！";
                    return null;
                }
                catch (Exception e)
                {
                    // Any other failure rolls back and returns the exception message through
                    // error.
                    transaction.Rollback();
                    error = e.Message;
                    return null;
                }
                finally
                {
                    transaction.Dispose();
                }

                // AfterAgree always returns true, so this branch is never taken as written.
                if (!AfterAgree(master, operId, mstDTO, ref error))
                {
                    return null;
                }
                // The reply gets the stored approval fields and time stamp, so the client sees
                // what was saved.
                DealAgreeReturnMasterDTO(mstDTO, master, operId, operName);
                return mstDTO;
            }
            else
            {//加盟店与地区仓不需要执行该方法
                return null;
            }
        }
        /// <summary>
        /// 处理同意与不同意的返回值
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        private void DealAgreeReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, String operId, String operName)
        {
            mstDTO.other_appr_flag = master.other_appr_flag;
            mstDTO.other_appr_date = master.other_appr_date;
            mstDTO.other_appr_man = master.other_appr_man;
            mstDTO.area_appr_flag = master.area_appr_flag;
            mstDTO.area_appr_date = master.area_appr_date;
            mstDTO.area_appr_man = master.area_appr_man;
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// 审核前的校验
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private Boolean ValidateBeforeAgree(TAMasterDTO mstDTO, ref String error)
        {
            // Only the isApproved flag is checked.
            var isApproved = mstDTO.isApproved; //不审核不允许操作
            if (!isApproved)
            {
                error = "请先审核单据，才可以进行同意和不同意操作！";
                return false;
            }

            return true;
        }
        /// <summary>
        /// 同意或是不同意之后的操作
        /// </summary>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="mstDTO"></param>
        /// <param name="error"></param>
        private Boolean AfterAgree(t_im_sheet_master master, String operId, TAMasterDTO mstDTO, ref string error)
        {

            return true;
        }


        /// <summary>
        /// 是否是加盟店
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public Boolean IsJiaMengStore(string branchNo)
        {
            // Keeps the first four characters of the trimmed number, so "000123" is looked up as
            // "0001". A null value or one shorter than four characters after trimming throws.
            branchNo = branchNo.Trim().Substring(0, 4);
            var repository = new EvmetorRepository();
            // Searches through a new EvmetorRepository instead of Repository and returns true when
            // a branch with that number and trade_type "8" exists.
            var b = repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == branchNo && t.trade_type == "8");
            return b != null;
        }

    }
}
