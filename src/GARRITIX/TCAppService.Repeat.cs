/*
 * Implements the TC sheet service on top of BaseBusinessAppService for t_im_sheet_master and
 * t_im_sheet_detail records. For save and approve it turns TCMasterDTO and TCDetailDTO into
 * entities, stamping the sheet number, approval state and operator. The matching
 * Deal…ReturnMasterDTO overrides then copy the generated values back onto the DTO the caller
 * holds. During item entry it filters and validates items, and fills scheme prices, retail prices
 * and branch stock quantities from branch numbers found in the query-parameter dictionary. It also
 * builds a single 合计 footer row and renders a receipt as an HTML table; the constructor creates
 * the settings and sheet-number services that the flag properties and CreateNewMaster read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using Evmetor.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Linq.Expressions;
using System.Net;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;



namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class TCAppService : BaseBusinessAppService<TCMasterDTO, TCDetailDTO, TCOrderDTO, TCItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Settings service read again on every access of TransApprArea, TransApprHQ and
        /// GarritixInOut; nothing is cached.
        /// </summary>
        private IDOSetting _doSetSrv;
        /// <summary>
        /// Issues new sheet numbers in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// The TCValidator passed to the base is what SheetValidator returns, and Validator casts
        /// it back to ITCValidator.
        /// </summary>
        public TCAppService()
            : base(new TCValidator())
        {
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
        }
        /// <summary>
        /// 校验器
        /// </summary>
        protected virtual ITCValidator Validator
        {
            // The cast throws InvalidCastException if the base validator is not an ITCValidator.
            get { return (ITCValidator)base.SheetValidator; }
        }
        /// <summary>
        /// 新建一个空的主表对象
        /// </summary>
        /// <returns></returns>
        protected override t_im_sheet_master CreateNewMaster(TCMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master rather than an exception, and the caller decides
            // what that means.
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master master = new t_im_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;  //供应商
            master.d_branch_no = dto.d_branch_no;   //目的门店
            //from  dto
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            //translate  dto--->entity
            master.sheet_no = _sheetNoSrv.GetSheetNo("TC", branchNo);
            master.branch_flag = branchNo;
            // A new sheet always starts unapproved with order status Not, whatever the DTO holds.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            // db_no is fixed to "-" and trans_no to "TC", tagging the record as this sheet type in
            // the shared sheet tables.
            master.db_no = "-";
            master.trans_no = "TC";
            return master;
        }

        /// <summary>
        /// 新建一个修改的主表对象
        /// </summary>
        /// <returns></returns>
        protected override t_im_sheet_master CreateUpdateMaster(TCMasterDTO dto, string operId, string branchNo)
        {
            // There is no null check here, so a null dto throws NullReferenceException when its
            // fields are read.
            t_im_sheet_master master = new t_im_sheet_master();
            //from  dto
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;  //供应商
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;     //时间戳

            //translate  dto--->entity
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            return master;
        }

        /// <summary>
        /// 处理新增时需要处理返回主表的DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies back what CreateNewMaster generated, above all the sheet number, so the
            // client can refer to the saved sheet.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 处理修改时需要处理返回主表的DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After an update only the modifier's name and the time stamp are returned.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 新建一个空的明细表对象
        /// </summary>
        /// <returns></returns>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TCDetailDTO dto)
        {
            // Builds one detail row owned by the sheetNo argument; any sheet number on the DTO is
            // not used.
            t_im_sheet_detail detail = new t_im_sheet_detail();

            //copy  dto--. entity
            //id
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            //业务字段
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            // order_qty is not taken from the DTO, so every saved row gets 0.
            detail.order_qty = 0;    //后台赋值，默认为0
            detail.sheet_no = sheetNo;
            detail.item_barcode = dto.item_barcode;
            detail.produce_date = dto.produce_date;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_date = dto.valid_date;
            // The DTO's price, which the price-completion methods fill with the scheme price, is
            // stored in valid_price.
            detail.valid_price = dto.price;
            return detail;
        }


        /// <summary>
        /// 新建一个审核的主表对象
        /// </summary>
        /// <returns></returns>
        protected override t_im_sheet_master CreateApproveMaster(TCMasterDTO dto, string operId, string branchNo)
        {
            // Same null handling as CreateNewMaster.
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.supcust_no = dto.sup_no;  //供应商
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;     //时间戳
            // The approving operator and the current server local time are recorded, and
            // approve_flag becomes Approved.
            master.confirm_man = operId;     //审核人
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        /// <summary>
        /// 处理审核时需要处理返回主表的DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(TCMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date is taken from the master, so the DTO shows the approval time that was
            // stored rather than a second reading of the clock.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Builds a bare master whose only set field, voucher_no, points back to the given master's
        /// sheet number.
        /// </summary>
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            return new t_im_sheet_master()
            {
                voucher_no = master.sheet_no//作业单号
            };
        }

        /// <summary>
        /// 创建一个新的主表DTO
        /// </summary>
        /// <returns></returns>
        protected override TCMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            // Returns a fresh empty DTO; the master argument is not read.
            return new TCMasterDTO();
        }

        /// <summary>
        /// 更新选择商品后返回的基本信息。
        /// </summary>
        /// <param name="obj"></param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The value under "dBranchNo" goes in the second argument and "branchNo" in the third.
            // A missing key gives an empty string, not an exception.
            var DBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var FromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            // Scheme prices are looked up for this one item with the login branch as the last
            // argument, and the retail list ("2") is read for the login branch too; when a lookup
            // returns nothing, the matching field on obj keeps its previous value.
            List<PriceDTO> priceLst = GetSchemePrice(new List<string>() { obj.item_no }, FromBranchNo, DBranchNo, loginBranchNo);
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");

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
        /// 录入商品的时候，重载选择商品后返回的基本信息。
        /// </summary>
        /// <param name="obj"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing "branchNo" or "fromBranchNo" key becomes an empty string and is passed to
            // getBranchStockQty as such.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            // stock_qty is the item's quantity in branchNo, and other_stock is its quantity in
            // fromBranchNo.
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }

        /// <summary>
        /// Overload that takes the branches first and the item list last, then forwards to the base
        /// in the order itemNos, toBranchNo, fromBranchNo, login branch.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The dictionary indexer throws KeyNotFoundException when "loginBranchNo" is absent,
            // and the cast throws InvalidCastException if the value is not a string.
            string curBranchNo = (string)queryParams["loginBranchNo"];

            List<PriceDTO> res = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, curBranchNo);
            return res;
        }
        /// <summary>
        /// Always returns exactly one row labelled 合计, holding the column totals.
        /// </summary>
        public override List<TCDetailDTO> GetFooterDTO(List<TCDetailDTO> details)
        {
            List<TCDetailDTO> res = new List<TCDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal largeQty = 0, realQty = 0, orderQty = 0, subAmt = 0, saleTotal = 0, taxAmt = 0;
                foreach (TCDetailDTO row in details)
                {
                    // Null values count as 0; for example, real_qty values 3, null and 2.5 sum to
                    // 5.5.
                    largeQty += row.large_qty ?? 0;
                    realQty += row.real_qty ?? 0;
                    subAmt += row.sub_amt ?? 0;
                    saleTotal += row.sale_total ?? 0;
                    taxAmt += row.tax_amt ?? 0;
                }
                TCDetailDTO row1 = new TCDetailDTO();
                row1.item_no = "合计";
                row1.large_qty = largeQty;
                row1.real_qty = realQty;
                row1.sub_amt = subAmt;
                row1.sale_total = saleTotal;
                row1.tax_amt = taxAmt;
                res.Add(row1);
            }
            // For null or empty input the footer still has one row, carrying only the label with
            // all amounts left unset.
            if (res.Count == 0)
            {
                TCDetailDTO row1 = new TCDetailDTO();
                row1.item_no = "合计";
                res.Add(row1);
            }

            return res;
        }
        /// <summary>
        /// 默认列表回车
        /// </summary>
        /// <param name="dicQueryParams"></param>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Pressing Enter in the item list uses the same base filter as scanning, selection and
            // import.
            return CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// 录入商品的时候，补充过滤后货品信息的价格信息。
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Uses the same key handling as UpdatePriceInfoForReferenceInfo, but the retail price
            // is read for stockNo instead of the login branch, and the scheme price goes into
            // item.scheme_price.
            var FromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var DBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            List<PriceDTO> priceLst = GetSchemePrice(new List<string>() { item.item_no }, FromBranchNo, DBranchNo, curBranchNo);   //方案价
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");   //零售价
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
        /// 扫码录入回车
        /// </summary>
        /// <param name="dicQueryParams"></param>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);

        }
        /// <summary>
        /// 默认列表选择商品
        /// </summary>
        /// <param name="dicQueryParams"></param>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Batch form for detail rows: one scheme-price lookup and one retail lookup cover every
        /// item number.
        /// </summary>
        public override void CompletePriceInfo(List<TCDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            var FromBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var DBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = GetSchemePrice(itemNos, FromBranchNo, DBranchNo, curBranchNo);   //方案价
            List<PriceDTO> salePriceLst = getItemPriceBase(itemNos, stockNo, "2");   //零售价
            items.ForEach(p =>
            {
                // First with a predicate throws InvalidOperationException when either list has no
                // entry for a row's item_no, so every row needs both prices; duplicate item
                // numbers all take the first matching entry.
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            });

        }

        /// <summary>
        /// (弹层)导入
        /// </summary>
        /// <param name="dicQueryParams"></param>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// 凭证打印
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, TCMasterDTO master, List<TCDetailDTO> details)
        {
            // Builds the receipt as one HTML table in printDto.content: header lines with the
            // sheet number, both warehouses, the approval time and the people involved, then an
            // inner two-column item table, a total, the memo and two signature rows.
            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, branch_name and d_branch_name are trimmed before encoding, so none of them
            // may be null.
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">正品仓:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">试用仓:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // A null work_date prints as an empty string.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal totalReal = 0;
            // Each row's item_no and item_name are trimmed, so neither may be null.
            foreach (TCDetailDTO row in details)
            {
                sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(row.item_no.Trim()) + "/</td></tr>");
                // Convert.ToDecimal turns a null real_qty into 0, and each quantity is rounded to
                // two places before it is printed and added, so the total is the sum of the
                // printed values; for example, 1.234 and 2.111 print as 1.23 and 2.11 and total
                // 3.34.
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(row.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(row.real_qty), 2).ToString().Trim() + "</td></tr>");
                totalReal = totalReal + Math.Round(Convert.ToDecimal(row.real_qty), 2);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + totalReal.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }


        /// <summary>
        /// 是否允许区域内销售淘汰
        /// </summary>
        public bool TransApprArea { get { return _doSetSrv.TransApprArea(); } }

        /// <summary>
        /// 是否允许门店销售淘汰
        /// </summary>
        public bool TransApprHQ { get { return _doSetSrv.TransApprHQ(); } }

        /// <summary>
        /// 调拨发登记商品价格
        /// </summary>
        public bool GarritixInOut { get { return _doSetSrv.GarritixInOut(); } }


        /// <summary>
        /// 校验商品集合是否符合条件
        /// </summary>
        /// <param name="items"></param>
        /// <returns>返回符合条件的商品数</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is assigned on every path and stays empty whenever 0 is returned; a null
            // list is treated as empty.
            validItems = new List<InnerItemInfo>();
            if (items == null)
            {
                items = new List<InnerItemInfo>();
            }
            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }


            // With exactly one match the message names the specific reason, and the stock check
            // runs before the discontinued check.
            if (items.Count == 1)
            {
                InnerItemInfo item = items.First();
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }
                if (item.sale_flag == "2")    //2:已淘汰
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // With several matches, items flagged "2" or items neither stock-managed nor bundled
            // are dropped without a message; for example, three matches with one flagged "2"
            // return 2.
            validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// 校验商品集合是否符合条件,无单号
        /// </summary>
        /// <param name="items"></param>
        /// <returns>返回符合条件的商品</returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
          // Applies the same rule as the multi-item filter in ValidateItems but sets no message; a
          // null list makes Where throw ArgumentNullException.
          var valitem=items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
          return valitem;
        }
        /// <summary>
        /// 校验商品是否允许采购
        /// </summary>
        /// <param name="item"></param>
        /// <returns>是否允许</returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Checks run in order and the first failure sets msg: status must be "1", the item
            // must be stock-managed or bundled, and sale_flag must be neither "3" nor "2".
            if(item.status!="1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")  // 是否管理库存    是否捆绑商品
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "3")    //3:已停购
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")    //2:已淘汰
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Maps one item to the entry DTO: purchase_spec and purchase_tax become spec and tax,
        /// scheme_price becomes price, and avg_cost becomes cost_price.
        /// </summary>
        protected override TCItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            TCItemDTO itm = new TCItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,   //新增进货规格
                tax = item.purchase_tax, //新增进销项税
                unit_no = item.unit_no,   //单位

                pro_code1 = item.pro_code1,     //扩展属性
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,

                stock_type = item.stock_type,   //新增商品类型
                price = item.scheme_price,      //方案价格 
                cost_price = item.avg_cost,     //进货价
                sale_price = item.sale_price,   //零售价
                product_area = item.product_area,   //新增产地

                stock_qty = item.stock_qty         //库存
            };
            return itm;
        }
        /// <summary>
        /// A fresh detail row starts with all quantities and amounts at 0 and an empty memo, and
        /// carries the item's scheme, retail and cost prices.
        /// </summary>
        protected override TCDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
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

                pro_code1 = item.pro_code1,   //扩展属性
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
        /// 获取当前登录门店的试用仓信息
        /// </summary>
        /// <returns></returns>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            // Asks the common service for branches using fixed filter arguments and returns the
            // first match, or an empty BranchDTO when none is found; the total count is discarded.
            CommonAppService commonSer = new CommonAppService();
            int total;
            var lst = commonSer.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty, null, null, out total, currentOperId, "0","0","");
            if (lst.Count > 0)
                return lst[0];
            else
                return new BranchDTO();
        }

    }
}
