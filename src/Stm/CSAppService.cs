/*
 * Handles a stock sheet whose header names one item and quantity and whose rows list component
 * items, by plugging entity building and return-value hooks into the generic sheet service it
 * derives from. New, edit and approve requests each pass through a Create…Master hook and then a
 * Before…Save hook that recomputes sheet_amt from the rows. The base class then updates the
 * returned DTO through a Deal…Return hook. Item lookup for barcode entry runs GetItems: a
 * like-query, validation of the matched rows, de-duplication, then price fill-in and conversion to
 * a CSItemDTO. Further helpers build reference info with price masking by operator rights, footer
 * totals, import row refresh and an HTML receipt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Sys.Contract;
using EVMETOR.ESHOP5.Domain.Sys.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 组合拆分单 服务类
    /// </summary>
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO,
        t_im_comb_split_master, t_im_comb_split_detail>
    {
        /// <summary>
        /// Domain services used by the methods below. The constructor creates concrete
        /// implementations of each, so every instance has its own set.
        /// </summary>
        private ICSSetting _csSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IOperGrantService _grantSrv;
        private IBranchService _branchSrv;
        private IPriceService _priceSrv;

        /// <summary>
        /// Passes a CSValidator to the base class. The Validator property below relies on this,
        /// because it casts the stored validator back to ICSValidator.
        /// </summary>
        public CSAppService()
            : base(new CSValidator())
        {
            _csSetSrv = new CSSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _branchSrv = new BranchService();
            _priceSrv = new PriceService();
        }

        #region 辅助属性
        /// <summary>
        /// Typed view of the base validator. The cast succeeds because the constructor always
        /// supplies a CSValidator.
        /// </summary>
        protected virtual ICSValidator Validator
        {
            get
            {
                return (ICSValidator)base.SheetValidator;
            }
        }

        #endregion

        #region 重写父类方法
        // 此方法在保存"新增"单据数据(表头和表体)前执行,重写此方法可以在保存前修改表头和表体
        protected override void BeforeNewSave(t_im_comb_split_master master, List<t_im_comb_split_detail> details, string operId, string branchNo)
        {
            // The base hook runs first so its own changes to master and details are in place
            // before the amount is totalled.
            base.BeforeNewSave(master, details, operId, branchNo);
            // The header amount is rebuilt from scratch on every save, so any sheet_amt the client
            // sent is discarded.
            decimal? sheetAmt = 0;
            foreach (var item in details)
            {
                // A null qty or price counts as 0. For example, rows (qty 2, price 3.5) and (qty
                // 1, price null) give 7 + 0 = 7.
                sheetAmt = sheetAmt + (item.qty ?? 0) * (item.price ?? 0);
            }
            // With an empty details list the loop never runs and sheet_amt is set to 0, not null.
            master.sheet_amt = sheetAmt;
        }

        // 此方法在保存"编辑"单据数据(表头和表体)前执行,重写此方法可以在保存前修改表头和表体
        protected override void BeforeUpdateSave(t_im_comb_split_master master, List<t_im_comb_split_detail> details, List<t_im_comb_split_detail> addedDetails, List<t_im_comb_split_detail> deletedDetails, List<t_im_comb_split_detail> updatedDetails, string operId, string branchNo)
        {
            // Uses the same totalling as a new save over the full details list; the added, deleted
            // and updated lists are not consulted.
            base.BeforeNewSave(master, details, operId, branchNo);
            // Same rule as for a new sheet: sheet_amt is the sum of qty × price over all rows,
            // with nulls as 0.
            decimal? sheetAmt = 0;
            foreach (var item in details)
            {
                sheetAmt = sheetAmt + (item.qty ?? 0) * (item.price ?? 0);
            }
            master.sheet_amt = sheetAmt;
        }

        // 根据dto新建"新增"单据表头. dto中不包含数据库自动计算的字段(比如sheet_no, real_qty, sub_amt, tax_amt等)
        protected override t_im_comb_split_master CreateNewMaster(CSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            // Returns null for a null dto. The sheet number is taken from the sheet-number service
            // with the "CS" prefix and the login branch. branch_flag records the login branch,
            // while branch_no comes from the dto. Every new sheet starts as not approved.
            t_im_comb_split_master master = new t_im_comb_split_master
            {
                branch_no = dto.branch_no,
                memo = dto.memo,
                valid_date = dto.valid_date,
                item_no = dto.item_no,
                qty = dto.qty,
                price = dto.price,
                item_barcode = dto.item_barcode,
                produce_date = dto.produce_date,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("CS", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                db_no = dto.db_no,
                trans_no = "CS",
                confirmFlag = dto.confirmFlag
            };
            return master;
        }

        // 根据dto新建"编辑"单据表头. dto中不包含数据库自动计算的字段(比如real_qty, sub_amt, tax_amt等)
        protected override t_im_comb_split_master CreateUpdateMaster(CSMasterDTO dto, string operId, string branchNo)
        {
            // The edit header keeps the sheet_no sent by the client and resets approve_flag to not
            // approved. Unlike CreateNewMaster and CreateApproveMaster, a null dto is not checked
            // here.
            var master = new t_im_comb_split_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                db_no = dto.db_no,
                item_no = dto.item_no,
                valid_date = dto.valid_date,
                qty = dto.qty,
                price = dto.price,
                item_barcode = dto.item_barcode,
                produce_date = dto.produce_date,
                memo = dto.memo,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                confirmFlag = dto.confirmFlag
            };
            return master;
        }

        // 此方法在"编辑"单据更新成功后, dto对象转换成DTO后执行. 重写此方法可以在返回dto时附带一些额外信息
        protected override void DealUpdateReturnMasterDTO(CSMasterDTO mstDTO, t_im_comb_split_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Only the editor's name and the saved row's time_stamp are copied back. The caller
            // therefore receives the time_stamp the stored header now carries.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        // 根据dto新建表体. dto中不包含数据库自动计算的字段(比如sub_amt, tax_amt等)
        protected override t_im_comb_split_detail CreateDetail(string sheetNo, CSDetailDTO dto)
        {
            // The DTO's real_qty becomes the entity's qty, and the DTO's qty becomes hide_qty.
            // CheckQty relies on this split: hide_qty is the per-unit amount and qty the total.
            t_im_comb_split_detail detail = new t_im_comb_split_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                memo = dto.memo,
                sheet_no = sheetNo,
                valid_date = dto.valid_date,
                produce_date = dto.produce_date,
                item_barcode = dto.item_barcode,
                qty = dto.real_qty,
                hide_qty = dto.qty,
                price = dto.price
            };
            return detail;
        }

        /// <summary>
        /// 核对数量
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CheckQty(t_im_comb_split_master master, IList<t_im_comb_split_detail> details, ref string err)
        {
            // Collects, comma-separated, the item_no of every row whose total does not match. One
            // check therefore reports all failing rows at once.
            string strItems = string.Empty;
            for (int i = 0, j = details.Count(); i < j; i++)
            {
                t_im_comb_split_detail item = details[i];
                // A row passes when header qty × hide_qty equals the row qty. For example, header
                // qty 3 and hide_qty 2 require a row qty of 6. A null header qty or hide_qty is
                // treated as 0, so such a row passes only when its qty is 0.
                if ((master.qty ?? 0) * (item.hide_qty ?? 0) != item.qty)
                {
                    strItems += string.Format("{0},", item.item_no);
                }
            }

            // The trailing comma is cut before the item list is placed in the message. For
            // example, "A01,B02," becomes "A01,B02".
            if (!string.IsNullOrEmpty(strItems))
            {
                err = "成分商品[" + strItems.Substring(0, strItems.Length - 1) + "]数量异常,与实际成分商品数量不一致,请注意!";
                return false;
            }

            return true;
        }

        // 根据dto新建"审核"单据表头. dto中不包含数据库自动计算的字段(比如real_qty, sub_amt, tax_amt等)
        protected override t_im_comb_split_master CreateApproveMaster(CSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            // An approve header carries only the fields needed to identify the sheet and record
            // approval. The approver is the operator, and work_date is the server's current time.
            t_im_comb_split_master master = new t_im_comb_split_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = branchNo,
                time_stamp = dto.time_stamp,
                qty = dto.qty,
                item_barcode = dto.item_barcode,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                item_no = dto.item_no,
                valid_date = dto.valid_date,
                produce_date = dto.produce_date,
                confirmFlag = dto.confirmFlag
            };

            return master;
        }

        // 此方法在"审核"单据更新成功后, dto对象转换成DTO后执行. 重写此方法可以在返回dto时附带一些额外信息
        protected override void DealApproveReturnMasterDTO(CSMasterDTO mstDTO, t_im_comb_split_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Mirrors the approval fields written by CreateApproveMaster back into the DTO.
            // isApproved is set so the caller can switch the sheet to its approved state.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        // 必须被覆盖重写! 该方法返回审核单据表头中需要更新的属性列表
        protected override List<Expression<Func<t_im_comb_split_master, object>>> GetMasterApproveProperties()
        {
            // Only these three columns are written when a sheet is approved. A field set in
            // CreateApproveMaster but left out of this list is not persisted by the approval
            // update.
            return new List<Expression<Func<t_im_comb_split_master, object>>> {
                e => e.approve_flag, e => e.confirm_man, e => e.work_date
            };
        }

        // 根据表头创建一个空的Dto,用于传递表头数据
        protected override CSMasterDTO GetMasterDTO(t_im_comb_split_master master)
        {
            // Returns a new, empty DTO; no field of the master is copied here.
            CSMasterDTO mstDTO = new CSMasterDTO();
            return mstDTO;
        }
        #endregion

        #region 业务通用方法
        //获取单据参考信息
        public ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, string loginBranchNo, string operId, Dictionary<string, object> queryParams)
        {
            // Stock and price info are fetched through the purchase-item service first. The two
            // Update… calls then overwrite stock_qty, sale_price and price using the branch from
            // queryParams.
            POItemService service = new POItemService();
            ReferenceInfoDTO item = service.GetItemStockPrice(itemNo, branchNo, false);

            // The operator's price rights are read before any masking is applied.
            List<PriceGrantType> priceRight = _grantSrv.GetPriceRights(operId);
            // Masking must come after both updates. Otherwise UpdatePriceInfoForReferenceInfo
            // would write the hidden prices back.
            this.UpdateStockInfoForReferenceInfo(item, loginBranchNo, queryParams);
            this.UpdatePriceInfoForReferenceInfo(item, loginBranchNo, queryParams);
            // sale_price is hidden unless the operator holds the Both or Sale right; price is
            // hidden unless the operator holds Both or Default. For example, an operator with only
            // Sale keeps sale_price, and price is set to 0.
            if (!priceRight.Contains(PriceGrantType.Both) && !priceRight.Contains(PriceGrantType.Sale))
            {
                item.sale_price = 0;
            }
            if (!priceRight.Contains(PriceGrantType.Both) && !priceRight.Contains(PriceGrantType.Default))
            {
                item.price = 0;
            }
            return item;
        }

        //获取分店库存数量
        public decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            // Returns the branch service's stock figure unchanged, including null.
            return _branchSrv.GetBranchStock(itemNo, branchNo);
        }

        //更新单据参考信息中的价格
        public void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The branch comes from the "branchNo" query parameter; without it an empty string is
            // passed to the price service.
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            // Two price lookups for the same item are made, with price type "2" and "3". Type "2"
            // fills sale_price and type "3" fills price.
            List<PriceDTO> itemPrice2 = (List<PriceDTO>)_priceSrv.GetItemPriceBase(new List<string> { obj.item_no },
                                                                              branchNo, "2");

            List<PriceDTO> itemPrice3 = (List<PriceDTO>)_priceSrv.GetItemPriceBase(new List<string> { obj.item_no },
                                                                             branchNo, "3");
            // When a lookup returns no rows, the matching field keeps the value set earlier by
            // GetItemStockPrice. When it returns several rows, only the first is used.
            if (itemPrice2.Any())
            {
                obj.sale_price = itemPrice2.First().price;
            }
            if (itemPrice3.Any())
            {
                obj.price = itemPrice3.First().price;
            }
        }

        /// <summary>
        /// 更新单据参考信息中的库存数量
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Uses the same "branchNo" query parameter as the price update, so stock and prices
            // refer to the same branch.
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        #region 批调返回价格
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams,
                                                    List<string> itemNos)
        {
            return null;
        }
        #endregion

        #region 处理表体
        public override List<CSDetailDTO> GetFooterDTO(List<CSDetailDTO> details)
        {
            // Always returns exactly one footer row labelled "合计".
            List<CSDetailDTO> footerDetails = new List<CSDetailDTO>();
            // For a non-empty list, the row sums sub_amt and real_qty with nulls as 0. For
            // example, rows with real_qty 2, null and 3 give a total of 5.
            if (details != null && details.Count > 0)
            {
                decimal subAmt = 0, qty = 0;
                foreach (CSDetailDTO item in details)
                {
                    subAmt += item.sub_amt ?? 0;
                    qty += item.real_qty ?? 0;
                }
                CSDetailDTO totalRow = new CSDetailDTO
                {
                    item_no = "合计",
                    sub_amt = subAmt,
                    real_qty = qty
                };
                footerDetails.Add(totalRow);
            }

            // For a null or empty list, the footer row is still returned, but only its label is
            // set.
            if (footerDetails.Count == 0)
            {
                CSDetailDTO totalRow = new CSDetailDTO
                {
                    item_no = "合计"
                };
                footerDetails.Add(totalRow);
            }

            return footerDetails;
        }
        #endregion

        #region 条码输入 - 条码回车时事件 相关
        //条码回车时事件查询条件组合表达式
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Uses the shared base conditions, so barcode-enter, scan, item-select and import
            // lookups all filter the same way.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        //条码回车时 - 计算价格
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Looks up price type "0" for the given stock branch. When no price row exists, the
            // item keeps the price it already had from the item query.
            List<PriceDTO> list = (List<PriceDTO>)_priceSrv.GetItemPriceBase(new List<string>{item.item_no}, stockNo, "0");
            if (list.Any())
            {
                item.price = list.First().price;
            }
        }

        #endregion

        #region 条码输入 - 扫描 相关
        //条码输入 - 扫描查询条件组合表达式
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        //条码输入 - 增加查询商品 - 选择商品查询条件组合表达式
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        //条码输入 - 扫描 - 计算额外信息
        public void CompletePriceInfo(List<CSDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // All items are priced with one lookup call, not one per item.
            List<string> itemNos = items.Select(p => p.item_no).ToList();

            var priceLst = (List<PriceDTO>)_priceSrv.GetItemPriceBase(itemNos, stockNo, "0");
            items.ForEach(p =>
            {
                // Every item number must have a row in the price result; First throws
                // InvalidOperationException when none matches. sub_amt is then qty × price with
                // nulls as 0. For example, qty 4 and price 2.5 give 10.
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sub_amt = (p.qty.GetValueOrDefault() * p.price.GetValueOrDefault());
            });
        }

        #endregion

        #region 数据导入 相关
        //数据导入 - 获取导入数据上下文
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        //创建横挑基础查询条件
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Starts an empty condition list. Callers apply each entry with Where, so every added
            // expression narrows the item query further.
            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();

            return whereExprs;
        }

        /// <summary>
        /// 查询分区方法覆盖方法
        /// </summary>
        /// <param name="areaNo"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public virtual List<BranchAreaDTO> QueryBranchAreas(bool isArea, string areaNo, Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            // The filter is built by CreateBranchAreaWhereExpression from isArea, areaNo and the
            // query parameters.
            List<Expression<Func<t_bd_branch_area, bool>>> whereExprs = new List<Expression<Func<t_bd_branch_area, bool>>>();
            whereExprs = CreateBranchAreaWhereExpression(isArea, areaNo, queryParams);

            // Queries branch areas ordered by branch_clsno, one page at a time. total is set by
            // the repository query before the rows are converted to DTOs.
            var branchAreas = Repository.Query<t_bd_branch_area, string>(whereExprs, e => e.branch_clsno, true, pageIndex, pageSize, out total);

            var query = Convert2BranchAreaDTO(branchAreas, queryParams);
            return query;
        }

        #region 获取小票打印的html内容
        /// <summary>
        /// 格式化打印方法
        /// </summary>
        public void CreatePosPrintContent(PosPrintDTO printDto, CSMasterDTO master, List<CSDetailDTO> details)
        {
            // Builds the receipt as one outer HTML table with two columns. Header lines, a nested
            // item table and the totals and signature rows are all written into the same builder.
            StringBuilder printStr = new StringBuilder();
            printStr.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            printStr.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            printStr.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no and branch_name are trimmed before HTML encoding, so both must be non-null.
            printStr.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            printStr.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // A null work_date prints as an empty approval time; otherwise it is printed using
            // DateTime.ToString's default format.
            printStr.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : WebUtility.HtmlEncode(master.work_date.ToString())) + "</td></tr>");
            printStr.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            printStr.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            printStr.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");


            printStr.Append("<tr><td  colspan=\"2\">");
            printStr.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            printStr.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // The total is summed from the rounded quantities, so it equals the sum of the figures
            // printed on the lines.
            decimal sumQty = 0;
            foreach (var detailDto in details)
            {
                printStr.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(detailDto.item_no.Trim()) + "/</td></tr>");
                // Each item takes two rows: first the item number followed by "/", then the name
                // and quantity. real_qty is converted with Convert.ToDecimal, so null becomes 0.
                // It is rounded to 2 places with banker's rounding; for example, 2.345 prints as
                // 2.34.
                printStr.Append("<tr><td>" + WebUtility.HtmlEncode(detailDto.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(detailDto.real_qty), 2).ToString().Trim() + "</td></tr>");
                sumQty = sumQty + Math.Round(Convert.ToDecimal(detailDto.real_qty), 2);
            }
            printStr.Append("</table>");
            printStr.Append("</td></tr>");
            printStr.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // A non-breaking space follows the total so it does not touch the right edge of the
            // cell.
            printStr.Append("<tr><td>合计:</td><td align=\"right\">" + sumQty.ToString() + "&nbsp;</td></tr>");
            printStr.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            printStr.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            printStr.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            printStr.Append("</table>");

            printDto.content = printStr.ToString();
        }

        #endregion

        #endregion

        #region 输入模式相关
        //校对结果
        // 0 => 数据异常(未找到商品，商品不允许调整,商品不管理库存或非捆绑,商品已淘汰，禁止发生任何业务,或没有符合条件的商品)
        // >0 => 符合条件的商品数量
        //Action | 操作类型 | 条件 |
        //商品不存在 | 提示“商品【{0}】不存在或无效！”
        //商品不允许调整 | 提示“商品【{0}】不允许调整！”
        //商品不管理库存且非捆绑商品 | 提示“商品【{0}】不管理库存并且非捆绑商品，禁止发生仓库业务！”
        //商品已淘汰 | 提示“商品【{0}】已淘汰，禁止发生任何业务！”
        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is assigned before any return, so callers always receive a list, empty on
            // failure.
            validItems = new List<InnerItemInfo>();
            // A null list is handled like an empty one and yields the "not found or invalid"
            // message.
            var qitems = items ?? new List<InnerItemInfo>();
            // With no match the method returns 0 and msg explains why. With one match, the
            // specific reason for rejecting it is reported. With several matches, the rows are
            // filtered without per-item messages.
            if (qitems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (qitems.Count == 1)
            {
                // With a single match the checks run in order: status, then stock and bundle
                // flags, then sale_flag. The first failing check sets msg.
                InnerItemInfo single = qitems.First();
                // status must be exactly "1". This is checked only when exactly one item matched;
                // the multi-match filter below does not look at status.
                if (single.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许调整！", itemNo);
                    return 0;
                }
                if (single.item_stock != "1" && single.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生仓库业务！", itemNo);
                    return 0;
                }
                if (single.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }

            // Keeps items whose sale_flag is not "2" and which have either item_stock "1" or
            // combine_sta "1". For example, of three matches where one has sale_flag "2" and one
            // has neither flag set, only one remains and 1 is returned.
            validItems = qitems.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            else return validItems.Count;
        }

        /// <summary>
        /// Applies the same filter as ValidateItems but sets no message and does not look at
        /// status.
        /// </summary>
        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        /// <summary>
        /// Runs the same three checks, in the same order, as the single-match branch of
        /// ValidateItems, but on a de-duplicated item. msg names the item's own item_no.
        /// </summary>
        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许调整！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生仓库业务！", item.item_no);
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
        /// Maps purchase_spec to spec, purchase_tax to tax and avg_cost to cost_price. All other
        /// fields are copied under the same names.
        /// </summary>
        protected CSItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // price and sale_price come from the item as they stand at this point. GetItems calls
            // CompletePriceInfo before this, so price may already hold the type "0" price.
            var itemDTO = new CSItemDTO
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
                stock_qty = item.stock_qty
            };

            return itemDTO;
        }

        protected CSDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // A new row starts with zero quantities, amounts and tax and an empty memo. Prices and
            // codes are copied from the item, with avg_cost used as cost_price.
            var detailDTO = new CSDetailDTO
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
                large_qty = 0,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = ""
            };
            return detailDTO;
        }

        protected void RefreshScanDetailDTO(CSDetailDTO d)
        {
            // Recomputes sub_amt as qty × price with nulls as 0. For example, qty 3 and price null
            // give 0.
            d.sub_amt = d.qty.GetValueOrDefault() * d.price.GetValueOrDefault();
        }

        protected void RefreshImportDetailDTO(CSDetailDTO d)
        {
            // Same rule as for a scanned row: sub_amt is qty × price, nulls as 0.
            d.sub_amt = d.qty.GetValueOrDefault() * d.price.GetValueOrDefault();
        }

        protected void RefreshImportDetailDTO(CSDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only maps whose dest is "real_qty", "price" or "valid_date" change the row; any
            // other dest is ignored. Values are read from the DataRow column named by source.
            foreach (var columnMap in columnMaps)
            {
                // Each value goes through the SIConverter Try… helpers rather than a direct cast.
                switch (columnMap.dest)
                {
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[columnMap.source]);
                        break;
                }
            }
            // The amount is recomputed after the mapped values are applied, from qty and price
            // with nulls as 0.
            d.sub_amt = d.qty.GetValueOrDefault() * d.price.GetValueOrDefault();
        }
        #endregion

        #region 获取商品
        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="queryParams"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out CSItemDTO itemDTO, ref string msg)
        {
            // itemDTO is null unless exactly one item is resolved. The return value is 0 on
            // failure (msg set), 1 when itemDTO is filled, and otherwise the number of distinct
            // matches.
            itemDTO = null;
            // Exact matching is off unless "isItemExactMatch" is given.
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            // "popPageSizeSet" caps how many matched rows are loaded; the default cap is 200.
            int total = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // The like-query on itemNo is built first; extra conditions below are added to it
            // before any row is loaded.
            var queryAble = GetLikeQueryableItems(stockNo, curOperId, itemNo, isItemExactMatch);

            ///////添加额外查询条件/////////////////
            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = CreateOnItemEnterWhereExpr(queryParams);
            // Each extra expression is chained with Where, so all of them must hold.
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var exp in whereExprs)
                {
                    queryAble = queryAble.Where(exp);
                }
            }
            ///////添加额外查询条件/////////////////

            List<InnerItemInfo> matchedItems = queryAble.Take(total).ToList();
            List<InnerItemInfo> validItems;
            // Validation works on the capped list, so items beyond the cap are neither checked nor
            // counted.
            int count = ValidateItems(matchedItems, itemNo, out validItems, ref msg);
            // msg has already been set by ValidateItems when 0 is returned.
            if (count == 0) return 0; // 异常状态
            else
            {
                // The valid rows are projected to DistinctInnerItemInfo and collapsed by
                // InnerItemInfoComparer, so the count below is of distinct items, not raw rows.
                var items = DistinctQueryableItems(validItems);
                // When several distinct items remain, one whose item_no, item_subno or item_rem
                // equals itemNo exactly is chosen. For example, input "123" like-matches "123" and
                // "1234"; only "123" is equal, so 1 is returned with that item. With no exact
                // equal, or more than one, the distinct count is returned and itemDTO stays null.
                if (items.Count != 1)
                {
                    // 精确匹配 分两种情况,一种条码完全匹配到多个商品,则返回匹配到的商品列表。 另一种情况是没有完全匹配到商品或返回单个商品
                    var rslt = items.FindAll(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                    // A single exact hit is priced and converted in the same way as when only one
                    // distinct item was found.
                    if (rslt.Count == 1)
                    {
                        // 单商品处理
                        itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, rslt[0]);
                        return 1;
                    }
                    // 多商品处理
                    else
                        return items.Count;
                }
                else
                {
                    // 单商品处理
                    var item = items.First();
                    // Only one distinct item remains, so it is priced and returned without the
                    // exact-match test.
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, item);
                    return 1;
                }

            }
        }

        private CSItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo,
            CSItemDTO itemDTO, DistinctInnerItemInfo item)
        {
            // The price must be filled in before conversion, because Convert2ItemDTO copies
            // item.price as it stands. The incoming itemDTO argument is replaced, not read.
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            itemDTO = Convert2ItemDTO(item);
            return itemDTO;
        }

        private List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            // Each row is copied into a DistinctInnerItemInfo. A null sale_price becomes 0; every
            // other field is copied as it is.
            var qitems = items.Select(i => new DistinctInnerItemInfo{
                item_no = i.item_no,
                valid_days = i.valid_days,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_price = i.item_price,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                unit_no = i.unit_no,
                pro_code1 = i.pro_code1,
                pro_code2 = i.pro_code2,
                pro_code3 = i.pro_code3,
                pro_code4 = i.pro_code4,
                pro_code5 = i.pro_code5,
                pro_code6 = i.pro_code6,
                main_supcust = i.main_supcust,
                purchase_spec = i.purchase_spec,
                shipment_spec = i.shipment_spec,
                purchase_tax = i.purchase_tax,
                sale_tax = i.sale_tax,
                combine_sta = i.combine_sta,
                item_stock = i.item_stock,
                status = i.status,
                stock_type = i.stock_type,
                branch_no = i.branch_no,
                sale_flag = i.sale_flag,
                price = i.price,
                base_price = i.base_price,
                sale_price = i.sale_price ?? 0,
                vip_price = i.vip_price,
                scheme_price = i.scheme_price,
                vip_price2 = i.vip_price2,
                vip_price3 = i.vip_price3,
                vip_price4 = i.vip_price4,
                vip_price5 = i.vip_price5,
                base_price1 = i.base_price1,
                base_price2 = i.base_price2,
                base_price3 = i.base_price3,
                base_price4 = i.base_price4,
                base_price5 = i.base_price5,
                base_price6 = i.base_price6,
                base_price7 = i.base_price7,
                base_price8 = i.base_price8,
                product_area = i.product_area,
                stock_qty = i.stock_qty, // 有库存业务-集中配货-库房库存
                avg_cost = i.avg_cost // 有库存业务-集中配货-库房成本均价
            }
            );
            // InnerItemInfoComparer decides which rows count as the same item. Distinct keeps the
            // first of each equal group in input order.
            var uItems = qitems.Distinct(new InnerItemInfoComparer());
            return uItems.ToList();
        }

        public virtual int GetBarcodes(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curStockNo, out ItemBarcodeDTO itemDTO, ref string msg)
        {
            itemDTO = null;
            // The barcode query is built from the query parameters and both stock numbers, and is
            // loaded here in full, with no cap.
            var matchedItems = GetLikeQueryableBarcodes(stockNo, queryParams, curOperId, curStockNo);

            var items = matchedItems.ToList();
            var count = items.Count();
            // Return values follow GetItems: 0 with msg when nothing is found, 1 with itemDTO set,
            // otherwise the row count with itemDTO null.
            if (count == 0)
            {
                msg = "没有找到该批次信息!";
                return 0;
            }
            else
            {
                // With exactly one row, that row is itself returned as itemDTO, with no further
                // pricing or conversion.
                if (count == 1)
                {
                    // 单商品处理
                    var item = items.First();
                    itemDTO = item;
                    return 1;
                }
                else
                    return items.Count;

            }
        }
        #endregion
    }
}
