/*
 * Application service for sheets stamped with trans_no "TN", working over t_im_sheet_master and
 * t_im_sheet_detail. The base class drives the new, edit and approve flows and calls these
 * overrides: they turn master and detail DTOs into entities and copy the values held on the saved
 * entity back into the DTOs the caller receives. Item lookups for enter, scan, selection list and
 * import all take their filter from the base class's CreateBaseWhereExpr. Prices and stock come
 * from base helpers keyed by branch numbers read from a query-parameter dictionary. Item
 * validation, footer totals, an HTML receipt for POS printing, a branch lookup through
 * CommonAppService and four switches read from the DOSetting service complete the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Caching;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
	/// 正品转使用品
	/// </summary>
    public class TNAppService : BaseBusinessAppService<TNMasterDTO, TNDetailDTO, TNOrderDTO, TNItemDTO,
    t_im_sheet_master, t_im_sheet_detail>
    {       
        #region 初始化变量
        /// <summary>
        /// Settings service that the four switch properties near the end of the class query on each
        /// read; one instance is created per service object.
        /// </summary>
        private IDOSetting _doSetSrv;
        /// <summary>
        /// Supplies the new sheet number in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;                

        /// <summary>
        /// Hands a TNValidator to the base class, which keeps it as SheetValidator; the two helper
        /// services are then created directly in the constructor.
        /// </summary>
        public TNAppService()
            : base(new TNValidator() as BaseBusinessValidator<t_im_sheet_master, t_im_sheet_detail>)
        {
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
        }
        #endregion
        #region 验证器
        protected virtual ITNValidator Validator
        {
            get
            {
                // The cast uses as, so the property yields null rather than throwing if the stored
                // validator does not implement ITNValidator.
                return base.SheetValidator as ITNValidator;
            }
        }
        #endregion
        #region 业务单生成——新增
        /// <summary>
        /// Builds the entity for a new sheet; a null DTO yields null. Data fields come from the
        /// DTO, while the sheet number is freshly requested and the approve flag and order status
        /// start at NotApproved and OrderStatus.Not.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(TNMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_im_sheet_master m = new t_im_sheet_master();
            #region 自动生成
            m.branch_no = dto.branch_no;
            m.order_man = dto.order_man;
            m.memo = dto.memo;
            m.supcust_no = dto.sup_no;
            m.d_branch_no = dto.d_branch_no;
            m.oper_date = dto.oper_date;
            // The operator id is taken from the DTO; the operId argument is not read in this
            // method.
            m.oper_id = dto.oper_id;
            m.time_stamp = dto.time_stamp;
            m.voucher_no = dto.voucher_no;
            // Numbered under the login branch passed as branchNo, which is also stored in
            // branch_flag, rather than under dto.branch_no.
            m.sheet_no = this._sheetNoSrv.GetSheetNo("TN", branchNo);
            m.branch_flag = branchNo;
            m.approve_flag = ApproveFlag.NotApproved;
            m.order_status = OrderStatus.Not;
            // Fixed markers set on each new sheet of this kind.
            m.db_no = "-";
            m.trans_no = "TN";
            #endregion
            return m;
        }
        /// <summary>
        /// Builds the entity for an edited sheet. There is no null check here, so a null DTO throws
        /// NullReferenceException. The sheet number and time stamp come from the DTO, and the
        /// approve flag is set back to NotApproved.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(TNMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master m = new t_im_sheet_master();
            m.sheet_no = dto.sheet_no;
            m.branch_no = dto.branch_no;
            m.d_branch_no = dto.d_branch_no;
            m.voucher_no = dto.voucher_no;
            m.memo = dto.memo;
            m.supcust_no = dto.sup_no;
            m.order_man = dto.order_man;
            m.time_stamp = dto.time_stamp;
            m.approve_flag = ApproveFlag.NotApproved;
            m.order_status = OrderStatus.Not;
            return m;
        }
        protected override void DealNewReturnMasterDTO(TNMasterDTO mstDTO,
            t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After a new save, the DTO returned to the caller receives the sheet number, time
            // stamp, amount and print count from the saved entity, together with the operator's id
            // and name.
            mstDTO.sheet_no = master.sheet_no; mstDTO.oper_id = operId; mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt; mstDTO.print_num = master.print_num;
        }
        protected override void DealUpdateReturnMasterDTO(TNMasterDTO mstDTO,
            t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After an edit, only the modifier's name and the entity's time stamp are refreshed;
            // the other DTO fields stay as the caller sent them.
            mstDTO.modify_name = operName; mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// Maps one detail row. order_qty is forced to 0, and the row's scheme price (dto.price) is
        /// stored in valid_price, while sale_price keeps the retail price.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo,TNDetailDTO dto)
        {
            t_im_sheet_detail det = new t_im_sheet_detail();
            //此处，仅对DTO支持的成员（EF实体）进行赋值，后续通过AutoMapper更新完整成员数据
            det.flow_id = dto.flow_id;
            det.row_id = dto.row_id;
            det.item_no = dto.item_no;           
            det.large_qty = dto.large_qty;  
            det.sale_price = dto.sale_price;
            det.memo= dto.memo;
            det.real_qty = dto.real_qty;
            det.order_qty = 0;           
            det.sheet_no = sheetNo;
            det.item_barcode = dto.item_barcode;
            det.produce_date = dto.produce_date;
            det.sub_amt = dto.sub_amt;
            det.tax = dto.tax;
            det.valid_date = dto.valid_date;
            det.valid_price = dto.price;
            return det;
        }
        #endregion

        #region 业务单生成——审核
        /// <summary>
        /// Builds the entity for approval; a null DTO yields null. confirm_man is the approving
        /// operator, work_date is the server's local time at this call, and approve_flag becomes
        /// Approved.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(TNMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_im_sheet_master m = new t_im_sheet_master();
            #region 自动生成
            m.sheet_no = dto.sheet_no;
            m.branch_no = dto.branch_no;
            m.d_branch_no = dto.d_branch_no;
            m.voucher_no = dto.voucher_no;
            m.supcust_no = dto.sup_no;
            m.order_man = dto.order_man;
            m.time_stamp = dto.time_stamp;
            m.confirm_man = operId;
            m.work_date = DateTime.Now;
            m.approve_flag = ApproveFlag.Approved;
            #endregion
            return m;
        }

        protected override void DealApproveReturnMasterDTO(TNMasterDTO mstDTO,
            t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date is copied from the entity instead of reading the clock again, so the DTO
            // shows the time stamped in CreateApproveMaster whenever that entity is passed in.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId; mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp; mstDTO.isApproved = true;
        }


        #endregion

        #region 单据生成——快捷
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            t_im_sheet_master m = new t_im_sheet_master()
            {
                voucher_no = master.sheet_no //单据号绑定至参考单据号上
            };
            return m;
        }
        #endregion

        #region 得到BSM信息
        protected override TNMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            TNMasterDTO dto = new TNMasterDTO();
            return dto;
        }
        #endregion

        #region erp5新增
        /// <summary>
        /// Prefixes the base export name with the label 正品转使用品; for example, a base name X becomes
        /// 正品转使用品X. The item-number export below does the same.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "正品转使用品" + fileName;
            return fileName;
        }
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "正品转使用品" + fileName;
            return fileName;
        }
        /// <summary>
        /// Fills a reference row's scheme price and retail price. The branch numbers come from the
        /// optional branchNo and dBranchNo keys, and an absent key gives an empty string. The
        /// scheme price is looked up with branchNo then dBranchNo, and the retail price for
        /// loginBranchNo with type "2".
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var priceLst = this.GetSchemePrice(new List<string>() { obj.item_no }, branchNo, dBranchNo, loginBranchNo);
            var salePriceLst = this.getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");

            // Only the first returned price is used; an empty result leaves the field's existing
            // value in place.
            if (priceLst.Any()) obj.price = priceLst.First().price;
            if (salePriceLst.Any()) obj.sale_price = salePriceLst.First().price;
        }
        /// <summary>
        /// stock_qty is read for the fromBranchNo entry and other_stock for the branchNo entry. A
        /// missing key becomes an empty string, which is passed on as the branch number.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, fromBranchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// Public form that takes the login branch from queryParams. The loginBranchNo key must
        /// exist and hold a string, or the indexer throws KeyNotFoundException and the cast
        /// InvalidCastException. The arguments are reordered for the base overload, item list
        /// first.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            var loginBranchNo = (string)queryParams["loginBranchNo"];
            var result = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return result;
        }

        /// <summary>
        /// Returns exactly one row labelled 合计 that sums quantities, amounts and tax over the
        /// details, counting a null field as 0. For example, real_qty values 2, null and 3 sum to
        /// 5.
        /// </summary>
        public override List<TNDetailDTO> GetFooterDTO(List<TNDetailDTO> details)
        {
            List<TNDetailDTO> footer = new List<TNDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal totLargeQty = 0; //大单位数量
                decimal totRealQty = 0;//实际数量
                decimal totSubAmn = 0; //采购金额
                decimal totSaleTotal = 0;//零售金额
                decimal totTaxAmt = 0;//税金
                foreach (var dto in details)
                {
                    totLargeQty += dto.large_qty ?? 0;
                    totRealQty += dto.real_qty ?? 0;
                    totSubAmn += dto.sub_amt ?? 0;
                    totSaleTotal += dto.sale_total ?? 0;
                    totTaxAmt += dto.tax_amt ?? 0;
                }
                TNDetailDTO totDto = new TNDetailDTO();
                totDto.item_no = "合计";
                totDto.large_qty = totLargeQty;
                totDto.real_qty = totRealQty;
                totDto.sub_amt = totSubAmn;
                totDto.sale_total = totSaleTotal;
                totDto.tax_amt = totTaxAmt;
                footer.Add(totDto);
            }
            // Reached only when details was null or empty; the row then carries just the label,
            // and its numeric fields keep the DTO's defaults.
            if (footer.Count == 0)
            {
                TNDetailDTO totDto = new TNDetailDTO();
                totDto.item_no = "合计";
                footer.Add(totDto);
            }
            return footer;
        }

        #region Enter事件（回车）

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The enter-key, scan, selection-list and import lookups all delegate to the same base
            // filter, so one set of conditions applies however an item is picked.
            return base.CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Single-item price fill on item entry. The scheme price uses branchNo then dBranchNo
            // under curBranchNo, and the retail price is taken for the stock branch stockNo. A
            // missing price leaves the item's current value.
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var priceLst = this.GetSchemePrice(new List<string>() { item.item_no }, branchNo, dBranchNo, curBranchNo);
            var salePriceLst = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (priceLst.Any()) item.scheme_price = priceLst.First().price;
            if (salePriceLst.Any()) item.sale_price = salePriceLst.First().price;
        }
        #endregion

        #region 扫描事件
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return base.CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 选择商品列表

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return base.CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 更新价格信息

        public override void CompletePriceInfo(List<TNDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Batch form: one scheme-price query and one retail-price query cover all items, and
            // each item is then matched by item_no. Items sharing an item_no get the same prices,
            // and the first matching price wins. A null items list throws ArgumentNullException
            // from Select.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var priceLst = this.GetSchemePrice(itemNos, branchNo, dBranchNo, curBranchNo);
            var salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
            {
                // Like the single-item overloads, a missing price leaves the item's existing value
                // untouched.
                var schemePrice = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (schemePrice != null) p.price = schemePrice.price;
                var retailPrice = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (retailPrice != null) p.sale_price = retailPrice.price;
            });
        }

        #endregion

        #region 数据导入查询
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return base.CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region pos打印
        /// <summary>
        /// 生成 pos打印内容
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, TNMasterDTO master, List<TNDetailDTO> details)
        {
            //用html实现
            StringBuilder content = new StringBuilder();
            // Builds the receipt as one HTML table and writes it into printDto.content. The table
            // holds header rows, a nested table of items with their quantities, the quantity
            // total, the memo and two signature rows.
            content.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            content.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, branch_name, d_branch_name and each detail's item_no and item_name are
            // trimmed, so they must be non-null or a NullReferenceException is thrown.
            content.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");

            content.Append("<tr><td  colspan=\"2\">正品仓:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">试用仓:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // An approval time is printed only when work_date has a value, in the current
            // culture's default date format.
            content.Append("<tr><td  colspan=\"2\">审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");


            content.Append("<tr><td  colspan=\"2\">");
            content.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            content.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal totRealQty = 0;//实际数量
            foreach (var dto in details)
            {
                content.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(dto.item_no.Trim()) + "/</td></tr>");
                // Each quantity is rounded to 2 decimals with Math.Round's default to-even rule,
                // and the same rounded value goes into the total, so the total matches the printed
                // lines. For example, 1.234 and 2.346 print as 1.23 and 2.35 and total 3.58. A
                // null real_qty converts to 0.
                content.Append("<tr><td>" + WebUtility.HtmlEncode(dto.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(dto.real_qty), 2).ToString().Trim() + "</td></tr>");
                totRealQty += Math.Round(Convert.ToDecimal(dto.real_qty), 2);
            }
            content.Append("</table>");
            content.Append("</td></tr>");
            content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            content.Append("<tr><td>合计:</td><td align=\"right\">" + totRealQty.ToString() + "&nbsp;</td></tr>");

            content.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            content.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            content.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            content.Append("</table>");

            printDto.content = content.ToString();
        }
        #endregion

        #region 生成引入参数
        /// <summary>
        /// 审核区域（0当前 1总部）
        /// </summary>
        public bool TransApprArea
        {
            // Each switch calls the settings service on every read; nothing is cached in this
            // class.
            get { return _doSetSrv.TransApprArea(); }
        }
        /// <summary>
        /// 审核总部 0 门店(仓库)上级  1 门店(仓库)所属总部
        /// </summary>
        public bool TransApprHQ
        {
            get { return _doSetSrv.TransApprHQ(); }
        }
        /// <summary>
        /// 对外进销
        /// </summary>
        public bool GarritixInOut
        {
            get { return _doSetSrv.GarritixInOut(); }
        }
        /// <summary>
        /// 库存不足时，是否锁定保存
        /// </summary>
        public bool TryChangeBySheet
        {
            get { return _doSetSrv.TryChangeBySheet(); }
        }
        #endregion 
        #region 验证商品合法性
        /// <summary>
        /// 提示商品如无效及不包含在明细中的理由
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // Returns how many matches are usable and fills validItems; a return of 0 means
            // rejection, with msg set. A single match gets a specific reason, checked stock/bundle
            // first and sale_flag "2" second. Several matches are filtered without messages and
            // fail only if none remain. For example, three matches where one has sale_flag "2" and
            // one neither manages stock nor is a bundle return 1.
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty and reported as not found.
            var datas = items ?? new List<InnerItemInfo>();
            if (datas.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            if (datas.Count == 1)
            {
                var ele = datas.First();
                if (ele.item_stock != "1" && ele.combine_sta != "1")
                {
                    //如果是捆绑商品允许使用
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生业务！", itemNo);
                    return 0;
                }
                if (ele.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }


            // The single-item conditions reapplied to every match: sale_flag must not be "2", and
            // the item must manage stock or be a bundle.
            validItems = datas.Where(e =>
                e.sale_flag != "2" &&
                (e.item_stock == "1" || e.combine_sta == "1")
            ).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }
        /// <summary>
        /// Filter with no messages. A null list throws ArgumentNullException from Where.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Like ValidateItems, this keeps items that manage stock or are bundles.
            var datas = items.Where(e =>
                e.sale_flag != "2" &&
                (e.item_stock == "1" || e.combine_sta == "1")
            ).ToList();
            return datas;
        }
        /// <summary>
        /// The checks run in a fixed order, and the first failure sets msg and returns false:
        /// purchase status "1", then stock or bundle, then sale_flag "3", then sale_flag "2". An
        /// item failing several checks reports only the earliest.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")//商品是否允许采购
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }

            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }

            if (item.sale_flag == "3")//停购
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }

            if (item.sale_flag == "2")//淘汰
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }        
        #endregion
        #region 类型转换
        /// <summary>
        /// 内部商品信息-->选择列表用
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override TNItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Selection-list row: purchase_spec and purchase_tax become spec and tax, scheme_price
            // becomes price, and avg_cost becomes cost_price. The price fields therefore reflect
            // whatever CompletePriceInfo has already written onto the item.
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
        /// <summary>
        /// 内部商品信息-->明细DTO
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override TNDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Detail row for a newly picked item. Quantities, amounts and tax start at 0 and memo
            // is empty, so sheet totals begin from zero until a quantity is entered. Prices are
            // carried over from the completed item info.
            return new TNDetailDTO()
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
                real_qty =0 ,
                sale_price = item.sale_price,
                price = item.scheme_price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = ""
            };
        }
        #endregion

        #region 业务方法
        /// <summary>
        /// 获取当前门店的试用仓
        /// </summary>
        /// <returns></returns>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            // Asks CommonAppService for branches using fixed filter arguments and returns the
            // first one. An empty result gives a new empty BranchDTO, never null. totalCount only
            // satisfies the out parameter.
            CommonAppService srv = new CommonAppService();
            int totalCount;
            var data = srv.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty,
                "6", "8", string.Empty,
                default(int?), default(int?), out totalCount, currentOperId,
                "0", "0", "");
            return data.Count > 0 ? data[0] : new BranchDTO();
        }
        #endregion
        #endregion




    }
}
