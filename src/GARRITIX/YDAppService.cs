/*
 * Application service for "YD" sheets. It turns master and detail DTOs into t_pm_sheet_master and
 * t_pm_sheet_detail entities for the base class's new, update, approve and stop operations, and
 * fills result DTOs back from those entities. Before each save it recomputes every detail subtotal
 * as price times quantity. It also builds the footer total row, filters and checks items, looks up
 * reference prices, and renders an HTML ticket for POS printing. Several boolean and integer
 * display settings are read live from a YDSetting instance created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using System.Data;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Linq.Expressions;
using System.Net;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 永续配送单服务类
    /// </summary>
    public partial class YDAppService : BaseBusinessAppService<YDMasterDTO, YDDetailDTO, YDOrderDTO, YDItemDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {

        /// <summary>
        /// YDValidator is handed to the base class. The services created here back sheet-number
        /// generation in CreateNewMaster and every settings property below.
        /// </summary>
        public YDAppService()
            : base(new YDValidator())
        {
            _ydSetSrv = new YDSetting();
            _sheetNoSrv = new ESHOP5.Domain.Common.Implement.SheetNoService();
            _grantSrv = new OperGrantService();
        }


        protected override void BeforeNewSave(ESHOP5.Entity.t_pm_sheet_master master, System.Collections.Generic.List<ESHOP5.Entity.t_pm_sheet_detail> details, string operId, string branchNo)
        {
            // Overwrites whatever sub_amt the detail already had. Null price or quantity counts as
            // zero, so price 2.5 with qty 4 gives 10, while price 2.5 with no qty gives 0.
            foreach (var d in details)
            {
                //写死，数据库字段有精度
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }
            // The base logic runs after the loop, so it sees the recomputed subtotals rather than
            // the values the client sent.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave(t_pm_sheet_master master, System.Collections.Generic.List<t_pm_sheet_detail> details, System.Collections.Generic.List<t_pm_sheet_detail> addedDetails, System.Collections.Generic.List<t_pm_sheet_detail> deletedDetails, System.Collections.Generic.List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists become empty lists, so the loops below cannot throw and
            // the base receives empty lists instead of null. deletedDetails is passed through
            // unchanged.
            if (addedDetails == null)
            {
                addedDetails = new List<t_pm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_pm_sheet_detail>();
            }
            // The same price times quantity rule is applied to the full, added and updated lists.
            // A detail object present in more than one list is simply recomputed again to the same
            // value.
            foreach (var d in details)
            {
                //写死，数据库字段有精度
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }
            foreach (var d in addedDetails)
            {
                //写死，数据库字段有精度
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }
            foreach (var d in updatedDetails)
            {
                //写死，数据库字段有精度
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// A null DTO yields a null master. The sheet number is drawn with the "YD" prefix for the
        /// login branchNo, and branch_flag records that login branch, while branch_no comes from
        /// the DTO. New sheets always start unapproved with order status Not, and db_no and
        /// trans_no take fixed values.
        /// </summary>
        protected override ESHOP5.Entity.t_pm_sheet_master CreateNewMaster(YDMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.d_branch_no = dto.d_branch_no;
            master.valid_date = dto.valid_date;
            master.order_man = dto.order_man;
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;

            master.sheet_no = _sheetNoSrv.GetSheetNo("YD", branchNo);
            master.branch_flag = branchNo;
            master.approve_flag = ESHOP5.Domain.Core.ApproveFlag.NotApproved;
            master.order_status = ESHOP5.Domain.Core.OrderStatus.Not;

            master.db_no = "+";
            master.trans_no = "YD";
            return master;
        }
        /// <summary>
        /// Builds only the fields an edit may change. sheet_no from the DTO identifies the existing
        /// sheet, and time_stamp is carried from the DTO unchanged. Every update resets
        /// approve_flag to NotApproved and stamps modified_date with local server time. oper_id and
        /// oper_date are not set here.
        /// </summary>
        protected override ESHOP5.Entity.t_pm_sheet_master CreateUpdateMaster(YDMasterDTO dto, string operId, string branchNo)
        {
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.valid_date = dto.valid_date;
            master.modified_id = operId;
            master.modified_date = DateTime.Now;
            master.approve_flag = ESHOP5.Domain.Core.ApproveFlag.NotApproved;

            return master;
        }
        /// <summary>
        /// Copies the generated sheet_no and the operator back to the DTO, along with time_stamp,
        /// sheet_amt and print_num read from the master entity, so the caller sees those entity
        /// values.
        /// </summary>
        protected override void DealNewReturnMasterDTO(YDMasterDTO mstDTO, ESHOP5.Entity.t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// The operator name comes from the parameter, not from the master, since the entity only
        /// holds the modifier id.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(YDMasterDTO mstDTO, ESHOP5.Entity.t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// A null DTO price becomes a valid_price of 0. sub_amt is copied from the DTO, but the
        /// before-save hooks above overwrite sub_amt on any detail they receive.
        /// </summary>
        protected override ESHOP5.Entity.t_pm_sheet_detail CreateDetail(string sheetNo, YDDetailDTO dto)
        {
            t_pm_sheet_detail d = new t_pm_sheet_detail();
            d.flow_id = dto.flow_id;
            d.row_id = dto.row_id;
            d.item_no = dto.item_no;
            d.large_qty = dto.large_qty;
            d.memo = dto.memo;
            d.real_qty = dto.real_qty;
            d.sale_price = dto.sale_price;
            d.send_qty = dto.send_qty;
            d.sheet_no = sheetNo;
            d.sub_amt = dto.sub_amt;
            d.tax = dto.tax;
            d.valid_price = dto.price ?? 0;
            d.package_ratio = dto.package_ratio;
            return d;
        }

        /// <summary>
        /// Approval sets the approver to the current operator, work_date to local server time and
        /// approve_flag to Approved. Only the fields listed here are set.
        /// </summary>
        protected override ESHOP5.Entity.t_pm_sheet_master CreateApproveMaster(YDMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.supcust_no = dto.sup_no;
            master.valid_date = dto.valid_date;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            //在该方法里确认订货无其他操作
            master.approve_flag = ESHOP5.Domain.Core.ApproveFlag.Approved;
            return master;
        }
        /// <summary>
        /// confirm_man is taken from operId rather than from the master, and isApproved lets the
        /// client switch to its approved state.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(YDMasterDTO mstDTO, ESHOP5.Entity.t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Stopping changes only order_status to Stop. approve_flag is left unset on this entity.
        /// </summary>
        protected override t_pm_sheet_master CreateStopMaster(YDMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.order_status = ESHOP5.Domain.Core.OrderStatus.Stop;
            return master;
        }

        protected override void DealStopReturnMasterDTO(YDMasterDTO mstDTO, ESHOP5.Entity.t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        //如果需要特殊获取，即DTO有特殊成员
        protected override YDMasterDTO GetMasterDTO(ESHOP5.Entity.t_pm_sheet_master master)
        {
            YDMasterDTO mstDTO = new YDMasterDTO();
            return mstDTO;
        }

        #region 导出

        /// <summary>
        /// The sheet-type name is prefixed to the name produced by the base class's
        /// GenerateItemDetailsExportFileName.
        /// </summary>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "永续配送单" + fileName;
            return fileName;
        }

        #endregion
        /// <summary>
        /// Missing branchNo or fromBranchNo keys become empty strings. Only the first entry of each
        /// lookup result is used, and an empty result leaves that field of obj unchanged.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchId = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";

            // The scheme price lookup uses loginBranchNo as it was passed, before the
            // CurrentLoginBranchNo fallback below is applied.
            var dtoLst = GetSchemePrice(new List<string> { obj.item_no }, branchId, fromBranchNo, loginBranchNo);
            if (string.IsNullOrEmpty(loginBranchNo))
            {
                loginBranchNo = queryParams.ContainsKey("CurrentLoginBranchNo") ? Convert.ToString(queryParams["CurrentLoginBranchNo"]) : "";
            }
            // The base price lookup uses the possibly replaced loginBranchNo, and its result goes
            // into price, while the scheme lookup above goes into scheme_price.
            var dtoLst2 = getItemPriceBase(new List<String> { obj.item_no }, loginBranchNo, "0");
            if (dtoLst2.Any())
            {
                obj.price = dtoLst2.First().price;
            }
            if (dtoLst.Any())
            {
                obj.scheme_price = dtoLst.First().price;
            }
        }


        /// <summary>
        /// Always returns exactly one row labelled as the total. Null values count as zero, so rows
        /// with real_qty 3 and null give a real_qty of 3. A null or empty list yields a labelled
        /// row with all amounts left unset.
        /// </summary>
        public override List<YDDetailDTO> GetFooterDTO(List<YDDetailDTO> details)
        {
            List<YDDetailDTO> list = new List<YDDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0.0m;//大批量/大包装
                decimal real_qty = 0.0m;//配送量
                decimal send_qty = 0.0m;//实发量
                decimal sub_amt = 0.0m;//金额
                decimal sale_total = 0.0m;//售价金额
                decimal tax_amt = 0.0m;//税额

                foreach (var d in details)
                {
                    large_qty += d.large_qty.GetValueOrDefault(0);
                    real_qty += d.real_qty.GetValueOrDefault(0);
                    send_qty += d.send_qty.GetValueOrDefault(0);
                    sub_amt += d.sub_amt.GetValueOrDefault(0);
                    sale_total += d.sale_total.GetValueOrDefault(0);
                    tax_amt += d.tax_amt.GetValueOrDefault(0);
                }

                YDDetailDTO row = new YDDetailDTO();
                row.item_no = "合计";
                row.large_qty = large_qty;
                row.real_qty = real_qty;
                row.send_qty = send_qty;
                row.sub_amt = sub_amt;
                row.sale_total = sale_total;
                row.tax_amt = tax_amt;
                list.Add(row);
            }

            // This runs only when the input was null or empty, because otherwise the summed row
            // was already added.
            if (list.Count == 0)
            {
                YDDetailDTO row = new YDDetailDTO();
                row.item_no = "合计";
                list.Add(row);
            }
            return list;
        }
        #region 扫描枪、回车、催货的改动
        /// <summary>
        /// Enter-key item lookup and scanner lookup share CreateBaseWhereExpr, so both get the same
        /// filter list.
        /// </summary>
        protected override List<Expression<Func<ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var list = CreateBaseWhereExpr(dicQueryParams);
            return list;
        }

        protected override List<Expression<Func<ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var list = CreateBaseWhereExpr(dicQueryParams);
            return list;
        }
        #endregion
        /// <summary>
        /// A new list is returned on each call, so a caller that adds to it does not affect other
        /// calls. As written, the list is returned with no expressions in it.
        /// </summary>
        private List<Expression<Func<ESHOP5.Application.Core.InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var list = new List<Expression<Func<ESHOP5.Application.Core.InnerItemInfo, bool>>>();
            return list;
        }

        /// <summary>
        /// 数量输入小数设置【采购和配送】
        /// </summary>
        /// <returns></returns>
        public bool DYqty
        {
            // Each settings property queries YDSetting on every access, and nothing is cached, so
            // a changed setting shows on the next read.
            get
            {
                return _ydSetSrv.DYqty();
            }
        }

        /// <summary>
        /// 当前库存显示设置【采购和配送】
        /// </summary>
        /// <returns></returns>
        public bool CurStockDisplay
        {
            get
            {
                return _ydSetSrv.CurStockDisplay();
            }
        }

        /// <summary>
        /// 目标库存显示设置【采购和配送】
        /// </summary>
        /// <returns></returns>
        public bool TargetStockDisplay
        {
            get
            {
                return _ydSetSrv.TargetStockDisplay();
            }

        }

        /// <summary>
        /// 允许修改单据售价设置【采购和配送】
        /// </summary>
        /// <returns></returns>
        public bool ChangeSheetPrice
        {
            get
            {
                return _ydSetSrv.ChangeSheetPrice();
            }

        }

        /// <summary>
        /// 查询日期天数范围设置【采购和配送】
        /// </summary>
        /// <returns></returns>
        public int QueryDayRange
        {
            get
            {
                return _ydSetSrv.QueryDayRange();
            }
        }

        /// <summary>
        /// 获取有效的商品信息
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Only items whose sale_flag is not "2" and that manage stock or are bundled are kept.
            List<InnerItemInfo> dtos = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            // A null sale_flag passes the first test, since null is not equal to "2". The result
            // is a new list, and items itself is not modified.
            return dtos;
        }
        #region 扫描枪、回车、催货的改动
        /// <summary>
        /// The checks run in order and the first failure wins: status must be "1", then the item
        /// must manage stock or be bundled, then it must not be retired. For example, status "1"
        /// with item_stock "0" and combine_sta "0" gets the second message. msg is written only on
        /// failure.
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
            else if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
        #endregion




        /// <summary>
        /// 生成打印信息
        /// </summary>
        /// <returns></returns>
        public override void CreatePosPrintContent(PosPrintDTO printDto, YDMasterDTO master, List<YDDetailDTO> details)
        {
            // The print settings from printDto (width, font size, title height and title) are
            // inserted raw, while sheet and item values are HTML-encoded. sheet_no, branch_name,
            // d_branch_name, item_no and item_name are trimmed first, so they must not be null.
            StringBuilder builder = new StringBuilder();
            builder.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            builder.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">----------------------------------------</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">要货分店:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">供应商:" + WebUtility.HtmlEncode(master.sup_name ?? "") + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">发货分店:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // A missing approval time prints as an empty value instead of failing.
            builder.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : WebUtility.HtmlEncode(master.work_date.ToString())) + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-----------------------------------------</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">");
            builder.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            builder.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // The total adds each line's already-rounded quantity, so it always matches the
            // printed lines. Two lines of 1.004 print 1.00 each and total 2.00, whereas rounding
            // the raw sum 2.008 would give 2.01. A null real_qty converts to 0.
            decimal qty = 0;
            foreach (var d in details)
            {
                builder.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");
                builder.Append("<tr><td>" + WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                qty = qty + Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            builder.Append("</table>");
            builder.Append("</td></tr>");
            builder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------</td></tr>");
            builder.Append("<tr><td>合计:</td><td align=\"right\">" + qty.ToString() + "&nbsp;</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");

            builder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            builder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            builder.Append("</table>");
            // The HTML goes into printDto.content, and the method itself returns nothing.
            printDto.content = builder.ToString();
        }

        /// <summary>
        /// 是否只显示区域下的分店【采购和配送】
        /// </summary>
        /// <returns></returns>
        public bool OnlyShowAreaBranch
        {
            // Read from YDSetting each time it is accessed, like the other settings properties.
            get
            {
                return _ydSetSrv.OnlyShowAreaBranch();
            }
        }
        /// <summary>
        /// 根据分店设置查询出配送出库还是分店入库[采购和配送]
        /// </summary>
        public bool GarritixInOut
        {
            // The value comes straight from YDSetting. This class does not decide how it is used.
            get
            {
                return _ydSetSrv.GarritixInOut();
            }


        }
    }
}
