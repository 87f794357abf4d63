/*
 * Creates, updates and approves TO sheets (a t_im_sheet_master row with t_im_sheet_detail rows) by
 * overriding hooks of BaseBusinessAppService. For save, update and approve, the base class calls
 * the Create*Master and CreateDetail factories to turn DTOs into entities, then the
 * Deal*ReturnMasterDTO hooks copy stored values back onto the DTO returned to the caller. Item
 * entry goes through the Create*WhereExpr filters, ValidateItems and CheckItemIsValid,
 * CompletePriceInfo and the Convert2* mappers. The reference panel uses the price and stock
 * updaters. The two services created in the constructor supply sheet numbers and the setting
 * flags, and footer totals and POS print HTML are built from DTOs the caller has already loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 发货单应用服务
    /// </summary>
    public class TOAppService : BaseBusinessAppService<TOMasterDTO, TODetailDTO, TOOrderDTO, TOItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Supplies the three setting flags in the settings region. It is created once per service
        /// instance and asked again on every property read.
        /// </summary>
        private IDOSetting _doSetSrv;
        /// <summary>
        /// Generates sheet numbers. In this class it is used only by CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        #region Constructor

        /// <summary>
        /// 构造函数
        /// </summary>
        public TOAppService()
            : base( new TOValidator())
        {
            // Both collaborators are constructed here rather than passed in, so each TOAppService
            // instance owns its own pair. CreateNewMaster and the setting properties rely on them
            // being non-null.
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
        }

        #endregion

        #region Implementations of abstract methods

        /// <summary>
        /// 验证器
        /// </summary>
        protected virtual ITOValidator Validator { get { return (ITOValidator)SheetValidator; } }

        /// <summary>
        /// 通过主记录DTO创建业务单据主记录实体
        /// </summary>
        /// <param name="dto">主记录DTO</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">发生部门编号</param>
        /// <returns>t_im_sheet_master</returns>
        protected override t_im_sheet_master CreateNewMaster(TOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null entity instead of throwing, so the caller has to handle the
            // null result.
            if (dto == null) return null;
            // The sheet number is drawn with the "TO" prefix for the operating branch branchNo,
            // which is also stored in branch_flag. oper_id is taken from the DTO, not from the
            // operId argument. The status fields start as not approved with no order status, and
            // trans_no is fixed to "TO".
            t_im_sheet_master result = new t_im_sheet_master
            {
                branch_no = dto.branch_no,
                order_man=dto.order_man,
                memo = dto.memo,
                supcust_no=dto.sup_no,
                d_branch_no = dto.d_branch_no,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                voucher_no = dto.voucher_no,
                sheet_no = _sheetNoSrv.GetSheetNo("TO", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                db_no = "-",
                trans_no = "TO",
            };
            return result;
        }

        /// <summary>
        /// 通过主记录DTO创建业务单据主记录修改对象
        /// </summary>
        /// <param name="dto">主记录DTO</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">发生部门编号</param>
        /// <returns>t_im_sheet_master</returns>
        protected override t_im_sheet_master CreateUpdateMaster(TOMasterDTO dto, string operId, string branchNo)
        {
            // There is no null check here, unlike CreateNewMaster, so dto must be non-null. The
            // entity carries sheet_no to identify the sheet plus the editable fields, and it puts
            // approve_flag and order_status back to their initial values.
            t_im_sheet_master result = new t_im_sheet_master()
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
                order_status = OrderStatus.Not,
            };
            return result;
        }

        /// <summary>
        /// 处理待返回的主记录DTO（保存时）
        /// </summary>
        /// <param name="mstDTO">主记录DTO</param>
        /// <param name="master">主记录实体</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">发生部门编号</param>
        /// <param name="branchName">发生部门名称</param>
        protected override void DealNewReturnMasterDTO(TOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies values known only after saving (the generated sheet number, amount, print
            // count and time stamp) onto the DTO sent back. The operator id and name come from the
            // arguments, not from the entity.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 处理待返回的主记录DTO（更新时）
        /// </summary>
        /// <param name="mstDTO">主记录DTO</param>
        /// <param name="master">主记录实体</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">发生部门编号</param>
        /// <param name="branchName">发生部门名称</param>
        protected override void DealUpdateReturnMasterDTO(TOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After an update only the modifier's name and the refreshed time stamp are written
            // back. Every other DTO field keeps what the caller posted.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 通过单据编号、明细记录DTO创建业务单据明细记录实体
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dto">明细记录DTO</param>
        /// <returns>t_im_sheet_detail</returns>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TODetailDTO dto)
        {
            // Each row is tied to the sheetNo argument, not to any sheet number in the DTO.
            // order_qty always starts at 0, and the DTO's price is stored as valid_price while
            // sale_price and sub_amt are copied as entered.
            t_im_sheet_detail result = new t_im_sheet_detail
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
            return result;
        }

        /// <summary>
        /// 通过主记录DTO创建业务单据主记录审核对象
        /// </summary>
        /// <param name="dto">主记录DTO</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">发生部门编号</param>
        /// <returns>t_im_sheet_master</returns>
        protected override t_im_sheet_master CreateApproveMaster(TOMasterDTO dto, string operId, string branchNo)
        {
            // As in CreateNewMaster, a null DTO yields null.
            if (dto == null) return null;
            // confirm_man is stamped with the approving operator, work_date with the server's
            // local DateTime.Now, and approve_flag is switched to Approved. The other fields are
            // copied so the approved sheet can be identified.
            t_im_sheet_master result = new t_im_sheet_master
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
            return result;
        }

        /// <summary>
        /// 处理待返回的主记录DTO（审核时）
        /// </summary>
        /// <param name="mstDTO">主记录DTO</param>
        /// <param name="master">主记录实体</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">发生部门编号</param>
        /// <param name="branchName">发生部门名称</param>
        protected override void DealApproveReturnMasterDTO(TOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date is read back from the entity, so the caller sees the time stored at
            // approval. isApproved is set to true without looking at the entity.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 通过原业务单据主记录实体创建快速配货单据主记录实体
        /// </summary>
        /// <param name="master">原业务单据主记录实体</param>
        /// <returns>t_im_sheet_master</returns>
        private t_im_sheet_master CreateQuickDI(t_im_sheet_master master)
        {
            // Builds a master whose only set field is voucher_no, which points at the source
            // sheet's number. Every other field keeps its default.
            return new t_im_sheet_master
            {
                voucher_no = master.sheet_no,
            };
        }

        /// <summary>
        ///  通过业务单据主记录实体获取主记录DTO
        /// </summary>
        /// <param name="master">业务单据主记录实体</param>
        /// <returns>主记录DTO</returns>
        protected override TOMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            // Returns an empty DTO without reading master, so no entity value reaches the result.
            return new TOMasterDTO();
        }

        /// <summary>
        /// 供参照返回的商品价格的相关字段（结算价、零售价等）
        /// </summary>
        /// <param name="obj">ReferenceInfoDTO</param>
        /// <param name="loginBranchNo">登录门店</param>
        /// <param name="queryParams">查询条件</param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // toBranchNo is read from the "branchNo" key and fromBranchNo from "dBranchNo". A
            // missing key gives an empty string rather than an exception.
            string toBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");//发生门店
            string fromBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "");//把货单位

            // Both lookups are for the single item_no, so only the first entry of each is used. An
            // empty result leaves obj.price or obj.sale_price as it was.
            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { obj.item_no }, toBranchNo, fromBranchNo, loginBranchNo);
            // The sale price is looked up for the login branch with the "2" argument, independent
            // of the two branch numbers above.
            List<PriceDTO> saleFormula = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            if (priceLst.Any())
            {
                obj.price = priceLst.First().price;
            }
            if (saleFormula.Any())
            {
                obj.sale_price = saleFormula.First().price;
            }
        }
        /// <summary>
        /// 供参照返回的商品库存相关字段
        /// </summary>
        /// <param name="obj">ReferenceInfoDTO</param>
        /// <param name="loginBranchNo">登录门店</param>
        /// <param name="queryParams">查询条件</param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // stock_qty is the stock at the "branchNo" branch and other_stock the stock at
            // "fromBranchNo". Missing keys pass an empty branch number to getBranchStockQty.
            string branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");//总部 
            string fromBranchNo = Convert.ToString(queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "");
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);

        }
        /// <summary>
        /// 获取发货单商品促销价
        /// </summary>
        /// <param name="toBranchNo">发生店存编号</param>
        /// <param name="fromBranchNo">把货店存编号</param>
        /// <param name="queryParams">参数</param>
        /// <param name="itemNos">商品编号</param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The indexer and direct cast mean queryParams must hold "loginBranchNo". A missing
            // key throws KeyNotFoundException, and a value that is not a string throws
            // InvalidCastException.
            String loginBranchNo = (string)queryParams["loginBranchNo"];//登录部门
            // Reorders the arguments for the base overload, which takes the item list first and
            // the login branch last.
            List<PriceDTO> priceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return priceLst;
        }
        /// <summary>
        /// 获取表尾信息
        /// </summary>
        /// <param name="details">从表信息</param>
        /// <returns></returns>
        public override List<TODetailDTO> GetFooterDTO(List<TODetailDTO> details)
        {
            // The method always returns exactly one row, whose item_no carries the total label. It
            // is filled with sums when there are details, and left bare otherwise.
            List<TODetailDTO> dtlFooterDTO = new List<TODetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal largeQty = 0;
                decimal realQty = 0;
                decimal subAmt = 0;
                decimal saleTotal = 0;
                decimal taxAmt = 0;
                foreach (TODetailDTO item in details)
                {
                    // Null values count as 0. For example, real_qty values 3, null and 2.5 give a
                    // footer real_qty of 5.5.
                    largeQty += item.large_qty ?? 0;
                    realQty += item.real_qty ?? 0;
                    subAmt += item.sub_amt ?? 0;
                    saleTotal += item.sale_total ?? 0;
                    taxAmt += item.tax_amt ?? 0;
                }
                TODetailDTO footer = new TODetailDTO();
                footer.item_no = "合计";
                footer.large_qty = largeQty;
                footer.real_qty = realQty;
                footer.sub_amt = subAmt;
                footer.sale_total = saleTotal;
                footer.tax_amt = taxAmt;
                dtlFooterDTO.Add(footer);
            }
            // This branch runs only when details is null or empty. The resulting total row keeps
            // its numeric fields null rather than 0.
            if (dtlFooterDTO.Count == 0)
            {
                TODetailDTO footer = new TODetailDTO();
                footer.item_no = "合计";
                dtlFooterDTO.Add(footer);
            }
            return dtlFooterDTO;
        }

        /// <summary>
        /// 录入自动带出商品时的过滤条件（由于录入自动带出商品中已含有必须领用的商品，
        /// 因此在此无需再加额外的过滤条件）
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item entry shares CreateBaseWhereExpr with scanning, selection and import. That
            // filter keeps trial items and drops bundles, and a change there affects all four
            // paths.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 完善价格信息（促销价和批发价）
        /// </summary>
        /// <param name="item">内部商品信息</param>
        /// <param name="stockNo">门店编号</param>
        /// <param name="queryParams">发生门店和所属门店</param>
        /// <param name="curOperId">当前操作员编号</param>
        /// <param name="curBranchNo">当前门店</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // For pricing, "dBranchNo" supplies toBranchNo and "branchNo" supplies fromBranchNo.
            // Missing keys become empty strings.
            string toBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "");//总部 
            string fromBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");//调货部门
            // The scheme price is resolved with curBranchNo as the login branch, while the sale
            // price below is taken for stockNo. The first entry of each non-empty result
            // overwrites the item's value.
            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { item.item_no }, toBranchNo, fromBranchNo, curBranchNo);
            List<PriceDTO> priceLst1 = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.scheme_price = priceLst.First().price;
            }
            if (priceLst1.Any())
            {
                item.sale_price = priceLst1.First().price;
            }
        }

        /// <summary>
        /// 扫描录入商品时的过滤条件（末级节点）
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 选单、导单、引用商品的过滤条件（末级节点）
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 完善明细信息
        /// </summary>
        /// <param name="items">首次引用而带出的明细信息</param>
        /// <param name="stockNo">门店编号</param>
        /// <param name="queryParams">发生门店和所属门店</param>
        /// <param name="curOperId">当前操作员编号</param>
        /// <param name="curBranchNo">当前门店</param>
        public override void CompletePriceInfo(List<TODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Prices for all rows are fetched in two batched calls. They are then matched back by
            // item_no, so rows sharing an item number get the same prices.
            List<string> itemLst = items.Select(p => p.item_no).ToList();
            string toBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "");//总部 
            string fromBranchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");//调货部门
            List<PriceDTO> priceLst = GetSchemePrice(itemLst.ToList(), toBranchNo, fromBranchNo, curBranchNo);
            List<PriceDTO> salePriceLst = getItemPriceBase(itemLst, stockNo, "2");
            items.ForEach(p =>
                {
                    // FirstOrDefault takes the first price entry for the row's item. A row with no
                    // entry keeps its existing price or sale_price.
                    PriceDTO schemePrice = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                    if (schemePrice != null) p.price = schemePrice.price;
                    PriceDTO salePrice = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                    if (salePrice != null) p.sale_price = salePrice.price;
                });
        }

        /// <summary>
        /// 导单第二步时的过滤条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 创建pos机打印的内容
        /// </summary>
        /// <param name="printDto">pos机打印界面</param>
        /// <param name="master">主记录信息</param>
        /// <param name="details">明细记录信息</param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, TOMasterDTO master, List<TODetailDTO> details)
        {
            // Builds the receipt as one HTML table: header lines, a nested two-column item table,
            // then the total, the memo and two signature rows. The finished string replaces
            // printDto.content.
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            strBuilder.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, branch_name and d_branch_name are trimmed before encoding, so they must be
            // non-null. The names and the memo further down are encoded without trimming.
            strBuilder.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">发放:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">领用:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : WebUtility.HtmlEncode(master.work_date.ToString())) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">");
            strBuilder.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            strBuilder.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal totalQty = 0;
            foreach (TODetailDTO d in details)
            {
                strBuilder.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");
                // Each item takes two rows: the item number alone, then the name with real_qty
                // rounded to two decimals. item_no and item_name must be non-null, while a null
                // real_qty prints as 0.
                strBuilder.Append("<tr><td>" + WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                // The total adds the rounded values, so it matches what is printed. For example,
                // 1.005 and 2.004 print as 1.00 and 2.00 and total 3.00, not 3.009.
                totalQty += Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            strBuilder.Append("</table>");
            strBuilder.Append("</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            strBuilder.Append("<tr><td>合计:</td><td align=\"right\">" + totalQty.ToString() + "&nbsp;</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            strBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            strBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            strBuilder.Append("</table>");
            printDto.content = strBuilder.ToString();
        }
        #endregion

        #region DCM设置字段

        /// <summary>
        /// 区域划拨是否需审批
        /// </summary>
        public bool TransApprArea
        {
            // Each read goes to the setting service again. Nothing is cached in this class.
            get { return _doSetSrv.TransApprArea(); }
        }

        /// <summary>
        /// 总部划拨是否需审批
        /// </summary>
        public bool TransApprHQ
        {
            get { return _doSetSrv.TransApprHQ(); }
        }

        /// <summary>
        /// 允许商品出入库
        /// </summary>
        public bool GarritixInOut
        {
            get { return _doSetSrv.GarritixInOut(); }
        }
        #endregion

        #region CheckingItem
        /// <summary>
        /// 验证获得的商品是否符合条件
        /// </summary>
        /// <param name="items">集合</param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="validItems">符合条件的商品信息</param>
        /// <param name="msg">返回信息</param>
        /// <returns>grid</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is assigned on every path, so callers get an empty list rather than null
            // on failure. A null items list is treated as empty.
            validItems = new List<InnerItemInfo>();
            var grids = items ?? new List<InnerItemInfo>();
            if (grids.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // A single match gets a message naming the specific reason it fails. With several
            // matches only the combined filter below applies.
            if (grids.Count == 1)
            {
                var item = grids.First();
                // The stock-or-bundle check runs before the discontinued check, so an item failing
                // both reports only the stock message.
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

            // Keeps items that are not discontinued and are either stock-managed or bundles.
            // Example: three matches, one discontinued, one neither stock-managed nor a bundle and
            // one stock-managed, give a return value of 1.
            validItems = grids.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            // The return value is the number of valid items. 0 always comes with msg set.
            return validItems.Count;
        }

        /// <summary>
        /// 查找符合条件的商品，集合中存在无效商品
        /// </summary>
        /// <param name="items">集合</param>
        /// <returns>符合条件的商品集合</returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Like ValidateItems, this filter accepts items that are stock-managed or bundles, so a
            // bundle without stock management is kept here as well.
            var grids = (from e in items
                         where e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")
                         select e).ToList();
            return grids;
        }

        /// <summary>
        /// 检测商品是否符合条件
        /// </summary>
        /// <param name="item">商品</param>
        /// <param name="msg">返回信息</param>
        /// <returns>符合条件返回True，否则返回False</returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The checks run in the order status, stock-or-bundle, discontinued. The first failure
            // sets msg and returns false, so only one reason is ever reported.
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
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }


            return true;
        }

        /// <summary>
        /// 将内部商品信息转换为商品信息
        /// </summary>
        /// <param name="item">内部商品信息</param>
        /// <returns>商品信息</returns>
        protected override TOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // price takes the scheme price that CompletePriceInfo filled in, and cost_price takes
            // the average cost. spec and tax come from the purchase fields.
            TOItemDTO dto = new TOItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,//标价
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
                cost_price = item.avg_cost,//出库成本价
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty
            };
            return dto;
        }

        /// <summary>
        /// 将内部商品信息转换为明细DTO
        /// </summary>
        /// <param name="item">内部商品信息</param>
        /// <returns>明细DTO</returns>
        protected override TODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // A new detail row starts with zero quantities, zero amounts and an empty memo, while
            // its prices are carried over from the item.
            return new TODetailDTO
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
                //促销价赋值
                price = item.scheme_price,
                
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
            };
        }
        #endregion

        /// <summary>
        /// 获取发生门店
        /// </summary>
        /// <param name="logingBranch">登录部门</param>
        /// <param name="loginTradeType">登录业态</param>
        /// <param name="isArea">区域：是 否</param>
        /// <param name="areaNo">区域编号</param>
        /// <param name="currentOperId">当前操作员编号</param>
        /// <returns>返回指定部门实例</returns>
        public virtual BranchDTO GetCurrentTryStock(string logingBranch, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            // Looks up branches through CommonAppService with fixed filter arguments. totalrecord
            // is needed only because the call has an out parameter.
            CommonAppService branchService = new CommonAppService();
            int totalrecord;
            List<BranchDTO> branchList = branchService.QueryBranches(logingBranch, loginTradeType, isArea, areaNo, string.Empty, "6", "8", string.Empty, null, null, out totalrecord, currentOperId, "0", "0", "");
            // Returns the first branch found, or an empty BranchDTO rather than null when there is
            // none.
            if (branchList.Count > 0) return branchList[0];
            return new BranchDTO();
        }
    }
}
