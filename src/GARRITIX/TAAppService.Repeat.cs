/*
 * Supplies the TA-sheet hooks that a generic business-sheet base class calls. The hooks turn DTOs
 * into t_im_sheet_master and t_im_sheet_detail entities for new, update, approve and stop saves,
 * then copy stored values back into the reply DTOs. Other members look up scheme prices, sale
 * prices and branch stock, filter and validate items, total the detail rows and render an HTML
 * receipt for POS printing. Most members are protected overrides, so the base type decides when
 * they run. The setting and numbering services are created once in the constructor and kept for
 * the object's lifetime.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.GARRITIX.AppDTO;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.SecurityLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using Microsoft.CSharp;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent.PosDriver;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// The type arguments bind the base workflow to the TA DTO types and to the t_im_sheet_master
    /// and t_im_sheet_detail entities, so every master and detail built below is one of those two
    /// entity types.
    /// </summary>
    public class TAAppService : BaseBusinessAppService<TAMasterDTO, TADetailDTO, TAOrderDTO, TAItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// _doSetSrv is read by GarritixInOut and _taSetSrv by TransApprHQ; both are asked on every
        /// property read, and the value is not cached here.
        /// </summary>
        private IDOSetting _doSetSrv;
        private ITASetting _taSetSrv;

        /// <summary>
        /// Supplies the new sheet number in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// The TAValidator handed to the base constructor is the object that Validator later casts
        /// back to ITAValidator; the three services are created here, once per service instance.
        /// </summary>
        public TAAppService() : base(new TAValidator())
        {
            this._doSetSrv = new DOSetting();
            this._taSetSrv = new TASetting();
            this._sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Casts the base SheetValidator on each read; this works only while the validator given to
        /// the base constructor implements ITAValidator, and otherwise throws InvalidCastException.
        /// </summary>
        protected virtual ITAValidator Validator
        {
            get
            {
                return (ITAValidator)SheetValidator;
            }
        }

        #region 创建实体对象方法
        /// <summary>
        /// Returns null for a null dto. Client-editable fields, including oper_id and oper_date,
        /// come from the DTO; the fields set afterwards fix the new sheet's starting state:
        /// unapproved, both extra approval flags "0", order status Not, db_no "-" and trans_no
        /// "TA".
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master model = new t_im_sheet_master();
            model.branch_no = dto.branch_no;
            model.order_man = dto.order_man;
            model.memo = dto.memo;
            model.supcust_no = dto.sup_no;
            model.d_branch_no = dto.d_branch_no;
            model.oper_date = dto.oper_date;
            model.oper_id = dto.oper_id;
            model.time_stamp = dto.time_stamp;
            model.voucher_no = dto.voucher_no;

            // The number is requested with the branchNo argument, which also becomes branch_flag,
            // not with dto.branch_no.
            model.sheet_no = _sheetNoSrv.GetSheetNo("TA", branchNo);

            model.branch_flag = branchNo;
            model.approve_flag = ApproveFlag.NotApproved;
            model.other_appr_flag = "0";
            model.area_appr_flag = "0";
            model.order_status = OrderStatus.Not;
            model.db_no = "-";
            model.trans_no = "TA";
            return model;
        }

        /// <summary>
        /// There is no null guard here, so dto must not be null. approve_flag and order_status are
        /// reset on the entity, but the columns an update actually writes are the ones listed by
        /// GetMasterUpdateProperties.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master model = new t_im_sheet_master();
            model.sheet_no = dto.sheet_no;
            model.branch_no = dto.branch_no;
            model.d_branch_no = dto.d_branch_no;
            model.voucher_no = dto.voucher_no;
            model.memo = dto.memo;
            model.supcust_no = dto.sup_no;
            model.order_man = dto.order_man;
            model.time_stamp = dto.time_stamp;
            model.approve_flag = ApproveFlag.NotApproved;
            model.order_status = OrderStatus.Not;
            return model;
        }

        /// <summary>
        /// Copies values from the stored entity into the reply, so the client receives the
        /// generated sheet number, the current time stamp, sheet_amt and print_num, together with
        /// the saving operator's id and name.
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
        /// After an update only the modifier name and the time stamp change in the reply; the rest
        /// of the DTO goes back as the client sent it.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Each row is stamped with the sheetNo passed in, so detail rows follow the master's
        /// number. order_qty is always 0 and the DTO's price is stored as valid_price; the other
        /// columns copy the DTO field of the same name.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TADetailDTO dto)
        {
            t_im_sheet_detail detail = new t_im_sheet_detail();

            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.order_qty = 0;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            detail.item_barcode = dto.item_barcode;
            detail.produce_date = dto.produce_date;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_date = dto.valid_date;
            detail.valid_price = dto.price;
            return detail;
        }
        #endregion

        #region 业务：审核操作相关方法
        /// <summary>
        /// Returns null for a null dto. Marks the sheet approved, with the caller as confirm_man
        /// and the server clock as work_date; GetMasterApproveProperties limits the approval write
        /// to those three columns.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master model = new t_im_sheet_master();
            model.sheet_no = dto.sheet_no;
            model.branch_no = dto.branch_no;
            model.d_branch_no = dto.d_branch_no;
            model.voucher_no = dto.voucher_no;
            model.supcust_no = dto.sup_no;
            model.order_man = dto.order_man;
            model.time_stamp = dto.time_stamp;
            model.confirm_man = operId;
            model.work_date = DateTime.Now;
            model.approve_flag = ApproveFlag.Approved;
            return model;
        }

        /// <summary>
        /// isApproved is set to true without reading master.approve_flag, and confirm_man and its
        /// display name come straight from the parameters rather than from the entity.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            return new t_im_sheet_master()
            {
                voucher_no = master.sheet_no
            };
        }
        #endregion

        #region 业务：终止操作相关方法
        /// <summary>
        /// Returns null for a null dto. Only order_status, set to "5", is listed by
        /// GetMasterStopProperties; the other fields travel on the entity but are not in that list.
        /// </summary>
        protected override t_im_sheet_master CreateStopMaster(TAMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master model = new t_im_sheet_master();
            model.sheet_no = dto.sheet_no;
            model.branch_no = dto.branch_no;
            model.d_branch_no = dto.d_branch_no;
            model.supcust_no = dto.sup_no;
            model.order_man = dto.order_man;
            model.time_stamp = dto.time_stamp;
            model.order_status = "5";
            return model;
        }

        /// <summary>
        /// Marks the reply as stopped and records the caller as modifier; time_stamp is taken from
        /// the entity so the client holds the stored value.
        /// </summary>
        protected override void DealStopReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        #endregion

        #region 创建DTO
        /// <summary>
        /// Maps just the branch and approval fields. isApproved is true only when approve_flag is
        /// exactly "1", so a null or any other value reads as not approved.
        /// </summary>
        protected override TAMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            TAMasterDTO mstDTO = new TAMasterDTO()
            {
                sheet_no = master.sheet_no,
                d_branch_no = master.d_branch_no,
                branch_no = master.branch_no,
                branch_flag = master.branch_flag,
                isApproved = master.approve_flag == "1",
                other_appr_flag = master.other_appr_flag,
                area_appr_flag = master.area_appr_flag
            };
            return mstDTO;
        }
        #endregion

        /// <summary>
        /// A missing query key becomes an empty string. The branchNo value goes to GetSchemePrice
        /// as the second argument and dBranchNo as the third, with the login branch last, while the
        /// sale price is looked up for the login branch. A price is assigned only when its list has
        /// entries, and then the first entry wins; an empty list leaves the field unchanged.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var from_branch_no = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var to_branch_no = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            List<PriceDTO> prices = GetSchemePrice(new List<string> { obj.item_no }, from_branch_no, to_branch_no, loginBranchNo);
            List<PriceDTO> salePrices = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");

            if (prices.Any())
            {
                obj.price = prices.First().price;
            }
            if (salePrices.Any())
            {
                obj.sale_price = salePrices.First().price;
            }
        }

        /// <summary>
        /// stock_qty is read for the branch in the branchNo key and other_stock for the
        /// fromBranchNo key; a missing key sends an empty branch number to getBranchStockQty.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            string branchNo = (queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            string fromBranchNo = (queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "");
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = this.getBranchStockQty(obj.item_no, fromBranchNo);
        }

        /// <summary>
        /// Takes the login branch from queryParams and forwards to the base lookup, which takes the
        /// item list first. A missing loginBranchNo key throws KeyNotFoundException and a
        /// non-string value throws InvalidCastException.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            return base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
        }

        #region 根据业务单据明细计算单据表头合计行(追加一行数据)
        /// <summary>
        /// Always returns exactly one row whose item_no is "合计". Nulls count as 0: real_qty values
        /// 3, null and 2 give a footer real_qty of 5. A null or empty list yields that row with
        /// only item_no set.
        /// </summary>
        public override List<TADetailDTO> GetFooterDTO(List<TADetailDTO> details)
        {
            List<TADetailDTO> footerDtos = new List<TADetailDTO>();

            if (details != null && details.Count > 0)
            {
                //计算合计行的单据金额信息
                decimal large_qty = 0, real_qty = 0, sub_amt = 0, sale_total = 0, tax_amt = 0;
                details.ForEach((i) =>
                {
                    large_qty += i.large_qty ?? 0;
                    real_qty += i.real_qty ?? 0;
                    sub_amt += i.sub_amt ?? 0;
                    sale_total += i.sale_total ?? 0;
                    tax_amt += i.tax_amt ?? 0;
                });

                //创建合计行(第一个表头列必须以"合计"两个字为开头，否则"全选"功能失效)
                TADetailDTO footerDTO = new TADetailDTO();
                footerDTO.item_no = "合计";
                footerDTO.large_qty = large_qty;
                footerDTO.real_qty = real_qty;
                footerDTO.sub_amt = sub_amt;
                footerDTO.sale_total = sale_total;
                footerDTO.tax_amt = tax_amt;

                footerDtos.Add(footerDTO);
            }

            //构造一个空的footer明细行，不然页面会报错
            if (footerDtos.Count == 0)
            {
                TADetailDTO footerDTO = new TADetailDTO();
                footerDTO.item_no = "合计";
                footerDtos.Add(footerDTO);
            }
            return footerDtos;
        }
        #endregion

        #region 扫描：扫描单个货号的条件
        /// <summary>
        /// The where lists for entering one item, scanning, selecting and importing all come from
        /// CreateBaseWhereExpr, which keeps items with try_flag "1" and combine_sta other than "1";
        /// changing it changes all four.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 补齐 DTO 信息
        /// <summary>
        /// Here the dBranchNo value is the second GetSchemePrice argument and branchNo the third,
        /// with curBranchNo as the login branch; the sale price is looked up by stockNo. Each price
        /// is written only when found, and then the first entry is taken.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var paramster = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var queryParams_branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            List<PriceDTO> prices = GetSchemePrice(new List<string>() { item.item_no }, paramster, queryParams_branchNo, curBranchNo);
            List<PriceDTO> salePrices = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (prices.Any())
            {
                item.scheme_price = prices.First().price;
            }
            if (salePrices.Any())
            {
                item.sale_price = salePrices.First().price;
            }
        }

        #endregion

        #region 导入明细行: 查询条件
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 选择商品sql:
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 补齐明细的价格信息
        /// <summary>
        /// Fetches scheme and sale prices for all rows in two calls, then matches each row by
        /// item_no. Every item number must have an entry in both lists: First throws
        /// InvalidOperationException at the first row without one, and the rows before it have
        /// already been updated.
        /// </summary>
        public override void CompletePriceInfo(List<TADetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            var paramster = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var queryParams_branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            List<PriceDTO> priceLst = GetSchemePrice(itemNos, paramster, queryParams_branchNo, curBranchNo);
            List<PriceDTO> salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
            {
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            });
        }
        #endregion

        #region 导入明细行: 查询条件
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        /// <summary>
        /// Renders the sheet as an HTML table into printDto.content. Width, font size, title height
        /// and title are inserted as given, while sheet and item text goes through
        /// WebUtility.HtmlEncode.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, TAMasterDTO master, List<TADetailDTO> details)
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            strBuilder.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // Trim is called on sheet_no, branch_name and d_branch_name, and on each item_no and
            // item_name below, so all of these must be non-null.
            strBuilder.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">正品仓:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">试用仓:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // A null work_date prints as nothing after the label.
            strBuilder.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">");
            strBuilder.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            strBuilder.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // large_qty here sums real_qty. Each row is first rounded to 2 places with
            // Math.Round's default to-even rule, so 1.005 and 2.125 print as 1.00 and 2.12 and
            // total 3.12. A null real_qty converts to 0.
            decimal large_qty = 0;
            foreach (TADetailDTO detail in details)
            {
                strBuilder.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(detail.item_no.Trim()) + "/</td></tr>");
                strBuilder.Append(" <tr><td>" + WebUtility.HtmlEncode(detail.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim() + "</td></tr>");
                large_qty += Math.Round(Convert.ToDecimal(detail.real_qty), 2);

            }
            strBuilder.Append("</table>");
            strBuilder.Append("</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            strBuilder.Append("<tr><td>合计:</td><td align=\"right\">" + large_qty.ToString() + "&nbsp;</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            strBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            strBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            strBuilder.Append("</table>");
            printDto.content = strBuilder.ToString();
        }


        /// <summary>
        /// Always false; no setting is read.
        /// </summary>
        public bool TransApprArea
        {
            get { return false; }
        }

        /// <summary>
        /// Asks _taSetSrv on every read.
        /// </summary>
        public bool TransApprHQ
        {
            get { return this._taSetSrv.SaleToTryApprHQ(); }
        }

        /// <summary>
        /// Delegates to _doSetSrv on every read.
        /// </summary>
        public bool GarritixInOut
        {
            get { return this._doSetSrv.GarritixInOut(); }
        }

        #region 选货：类特有的校验商品（如：根据调配单设置的审批方式，如果已审批不允许在点击选货按钮时加载商品了、等等）
        /// <summary>
        /// Returns the number of usable items and sets msg whenever it returns 0. With exactly one
        /// match, that item's own reason is reported; with several, only the combined filter below
        /// counts. Example: two matches, one with sale_flag "2" and one with item_stock "1", return
        /// 1 with the second item in validItems and msg left untouched.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> innerItems = items ?? new List<InnerItemInfo>();
            if (innerItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // For a single match the stock check runs before the sale_flag check, so an item
            // failing both gets the stock message.
            if (innerItems.Count == 1)
            {
                InnerItemInfo item = innerItems.First();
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

            // Keeps items whose sale_flag is not "2" and that have either item_stock "1" or
            // combine_sta "1".
            validItems = innerItems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }
        #endregion



        #region 扫描：获得有效商品
        /// <summary>
        /// Keeps items with a sale_flag other than "2" and item_stock "1". Because item_stock "1"
        /// is already required, combine_sta never changes the result. A null list throws.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            List<InnerItemInfo> innerItems = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return innerItems;
        }
        #endregion

        #region 扫描：校验货号是否有效(如：不在0状态，已淘汰，不可进行采购业务的商品)
        /// <summary>
        /// The checks run in a fixed order and the first failure sets msg: status must be "1", then
        /// item_stock "1" or combine_sta "1" is needed, then sale_flag "3" and "2" are rejected. An
        /// item with status "0" and sale_flag "2" therefore gets only the status message.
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
        #endregion



        #region 扫描：转化扫描货号的表头信息
        /// <summary>
        /// price and cost_price come from scheme_price and avg_cost, and spec and tax from the
        /// purchase fields, so price and sale_price show whatever CompletePriceInfo last wrote into
        /// the item.
        /// </summary>
        protected override TAItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TAItemDTO dto = new TAItemDTO()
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
            return dto;
        }
        #endregion

        #region 扫描：转化扫描货号的明细信息
        /// <summary>
        /// Quantities and amounts start at 0 and memo at an empty string, so a new row totals
        /// nothing until its quantity is filled and the row is recalculated.
        /// </summary>
        protected override TADetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            TADetailDTO detailDTO = new TADetailDTO()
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
            return detailDTO;
        }
        #endregion

        #region 取得可用的试用仓(写该方法，是为了不修改代码，其他门市取出来的是特定的仓库，而不用修改代码)
        /// <summary>
        /// Builds its own CommonAppService per call and returns the first branch from a query with
        /// fixed filter arguments; when nothing is found the result is an empty BranchDTO, not
        /// null.
        /// </summary>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            CommonAppService commSrv = new CommonAppService();
            int total;
            List<BranchDTO> branchLst = commSrv.QueryBranches
                                          (logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", string.Empty,
                                          string.Empty, null, null, out total, currentOperId, "0", "0","");
            if (branchLst.Count > 0)
            {
                return branchLst[0];
            }
            return new BranchDTO();
        }
        #endregion



        #region 处理同意返回的表头DTO数据
        private void DealAgreeReturnMasterDTO(TAMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName)
        {
            mstDTO.other_appr_flag = master.other_appr_flag;
            mstDTO.other_appr_date = master.other_appr_date;
            mstDTO.other_appr_man = master.other_appr_man;
            mstDTO.area_appr_flag = master.area_appr_flag;
            mstDTO.area_appr_date = master.area_appr_date;
            mstDTO.area_appr_man = master.area_appr_man;
            mstDTO.time_stamp = master.time_stamp;
        }

        private bool ValidateBeforeAgree(TAMasterDTO mstDTO, ref string error)
        {
            if (!mstDTO.isApproved)
            {
                error = "请先审核单据，才可以进行同意和不同意操作！";
                return false;
            }
            return true;
        }

        private bool AfterAgree(t_im_sheet_master master, string operId, TAMasterDTO mstDTO, ref string error)
        {
            return true;
        }
        #endregion


    

      
    }
}
