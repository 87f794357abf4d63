/*
 * Builds and maintains sheets stored as t_pm_sheet_master and t_pm_sheet_detail rows with trans_no
 * "DY", through override hooks that the generic base service calls during save, stop, lookup and
 * print. The Create methods map DTOs to new entities, the Before save hooks recompute line
 * amounts, and the Deal return methods copy generated values back into the caller's DTO. Prices
 * come from GetSchemePrice and getItemPriceBase, keyed by item number and by branch values read
 * from the query parameter dictionary. Item picking runs raw SQL chosen by selection type and
 * keeps the rows in a cache shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService : BaseBusinessAppService<DYKTMasterDTO, DYKTDetailDTO, DYKTOrderDTO, DYKTItemDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Source of every setting property in this class; each property read calls it again, so no
        /// value is held here.
        /// </summary>
        private IDYSetting _dySetSrv;
        /// <summary>
        /// Issues the sheet number that CreateNewMaster gives each new master.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private IOperGrantService _grantSrv;
        /// <summary>
        /// Holds item lists between LoadSelectItems calls, keyed by the filter values described
        /// there.
        /// </summary>
        private ICache _cache;

        /// <summary>
        /// The DYValidator handed to the base becomes SheetValidator, which the Validator property
        /// below casts back.
        /// </summary>
        public DYKTAppService()
            : base(new DYValidator())
        {
            _dySetSrv = new DYSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _cache = new Cache();
        }

        /// <summary>
        /// The cast holds only while the constructor keeps passing a validator of this interface
        /// type to the base.
        /// </summary>
        protected virtual IDYValidator Validator
        {
            get { return (IDYValidator)base.SheetValidator; }
        }

        /// <summary>
        /// sub_amt is rebuilt as valid_price times real_qty, with a missing value counted as 0; for
        /// example a price of 2.5 and a quantity of 4 give 10, while a null price gives 0. This
        /// runs before the base save logic, so whatever sub_amt the client sent is replaced.
        /// </summary>
        protected override void BeforeNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var d in details)
            {
                d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Null added or updated lists are swapped for empty ones so the loops and the base call
        /// get non-null lists; deletedDetails is passed on unchanged, null included.
        /// </summary>
        protected override void BeforeUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            if (addedDetails == null)
            {
                addedDetails = new List<t_pm_sheet_detail>();
            }

            if (updatedDetails == null)
            {
                updatedDetails = new List<t_pm_sheet_detail>();
            }

            // Every list gets the same valid_price times real_qty recomputation, so a row present
            // in more than one list ends with the same amount.
            foreach (var d in details)
            {
                d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            }
            foreach (var d in addedDetails)
            {
                d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            }
            foreach (var d in updatedDetails)
            {
                d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// A null DTO yields null and no sheet number is requested.
        /// </summary>
        protected override t_pm_sheet_master CreateNewMaster(DYKTMasterDTO dto, string operId, string branchNo)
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
            // The number is drawn for the logged-in branch passed in as branchNo, not for
            // dto.branch_no.
            master.sheet_no = _sheetNoSrv.GetSheetNo("DY", branchNo);
            master.branch_flag = branchNo;
            // A new sheet always starts unapproved with order status Not, and branch_flag records
            // the creating branch.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = "+";
            master.trans_no = "DY";

            return master;
        }

        /// <summary>
        /// Unlike the new and stop paths there is no null check, so a null DTO throws here.
        /// </summary>
        protected override t_pm_sheet_master CreateUpdateMaster(DYKTMasterDTO dto, string operId, string branchNo)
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
            // Any edit resets the sheet to unapproved; oper_id and oper_date are not set, so only
            // the modified fields record who changed it and when.
            master.approve_flag = ApproveFlag.NotApproved;
            master.trans_no = "DY";

            return master;
        }

        /// <summary>
        /// Copies values fixed during the save, such as the issued sheet number and time stamp,
        /// back into the DTO returned to the caller.
        /// </summary>
        protected override void DealNewReturnMasterDTO(DYKTMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// The modifier name is the current operator's name passed in, not a value read from the
        /// saved master.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(DYKTMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// valid_price falls back to 0 when the DTO has no price; the sub_amt copied here is
        /// overwritten by the save hooks above for the rows they receive.
        /// </summary>
        protected override t_pm_sheet_detail CreateDetail(string sheetNo, DYKTDetailDTO dto)
        {
            t_pm_sheet_detail detail = new t_pm_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sale_price = dto.sale_price;
            detail.send_qty = dto.send_qty;
            detail.sheet_no = sheetNo;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_price = dto.price ?? 0;
            detail.package_ratio = dto.package_ratio;

            return detail;
        }



        /// <summary>
        /// A stop master carries only key fields, the time stamp and the Stop status; a null DTO
        /// yields null.
        /// </summary>
        protected override t_pm_sheet_master CreateStopMaster(DYKTMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_pm_sheet_master master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.order_status = OrderStatus.Stop;

            return master;
        }

        /// <summary>
        /// Marks the returned DTO as stopped and records the current operator as modifier.
        /// </summary>
        protected override void DealStopReturnMasterDTO(DYKTMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override DYKTMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            DYKTMasterDTO ret = new DYKTMasterDTO();

            return ret;
        }

        /// <summary>
        /// Prepends a fixed Chinese label to the name the base builds for the sheet number.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string result = base.GenerateItemDetailsExportFileName(sheetNo);
            result = "要货单" + result;
            return result;
        }

        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string result = base.GenerateItemDetailsExportFileName(sheetNo);
            result = "要货单" + result;
            return result;
        }

        /// <summary>
        /// Branch values missing from queryParams become empty strings before the scheme price
        /// lookup.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo,Dictionary<string,object> queryParams)
        {
            string branchNo;
            string fromBranchNo;
            branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            fromBranchNo = Convert.ToString(queryParams.ContainsKey("fromBranchNo") ? queryParams["fromBranchNo"] : "");
            // This lookup uses loginBranchNo as passed in, before the fallback below can fill it.
            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { obj.item_no }, branchNo, fromBranchNo, loginBranchNo);

            // When the caller gives no login branch, CurrentLoginBranchNo from queryParams is
            // used, or an empty string if that key is absent too.
            if (string.IsNullOrEmpty(loginBranchNo))
            {
                loginBranchNo =
                    queryParams.ContainsKey("CurrentLoginBranchNo")
                        ? Convert.ToString(queryParams["CurrentLoginBranchNo"])
                        : "";
            }

            // Price code "0" is read for the login branch; only the first returned entry is used.
            var CGLstNew = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "0");

            // When a lookup returns nothing, the matching field on obj keeps its prior value.
            if (CGLstNew.Any())
            {
                obj.price = CGLstNew.First().price;
            }

            if (priceLst.Any())
            {
                obj.scheme_price = priceLst.First().price;
            }
        }

        /// <summary>
        /// The base area filters are added only when the type parameter is the string "0"; any
        /// other or missing type returns an empty list, so this method adds no conditions.
        /// </summary>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo,Dictionary<string,object> queryParams)
        {
            var CreateWhereExpressionLst = new List<Expression<Func<t_bd_branch_area, bool>>>();
            // The value is read through dynamic ToObject<string>(), so a present type entry must
            // expose that method or a runtime binder error occurs.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
           
            if ("0".Equals(type) == true)
            {
                CreateWhereExpressionLst.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo,queryParams));
            }

            return CreateWhereExpressionLst;
        }

        /// <summary>
        /// Sums each quantity and amount column over all rows into one footer row labelled with the
        /// fixed total text, counting nulls as 0; rows with real_qty 3 and null give a total of 3.
        /// </summary>
        public override List<DYKTDetailDTO> GetFooterDTO(List<DYKTDetailDTO> details)
        {
            List<DYKTDetailDTO> retList = new List<DYKTDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal tot_large_qty = 0;
                decimal tot_real_qty = 0;
                decimal tot_send_qty = 0;
                decimal tot_sheet_qty = 0;
                decimal tot_faxsheet_amt = 0;
                decimal tot_tax_amt = 0;
                foreach (var item in details)
                {
                    tot_large_qty += (item.large_qty ?? 0);
                    tot_real_qty += (item.real_qty ?? 0);
                    tot_send_qty += (item.send_qty ?? 0);
                    // The sub_amt column total is kept in tot_sheet_qty and written back to
                    // sub_amt below.
                    tot_sheet_qty += (item.sub_amt ?? 0);
                    tot_faxsheet_amt += (item.sale_total ?? 0);
                    tot_tax_amt += (item.tax_amt ?? 0);
                }
                DYKTDetailDTO model = new DYKTDetailDTO();
                model.item_no = "合计";
                model.large_qty = tot_large_qty;
                model.real_qty = tot_real_qty;
                model.send_qty = tot_send_qty;
                model.sub_amt = tot_sheet_qty;
                model.sale_total = tot_faxsheet_amt;
                model.tax_amt = tot_tax_amt;
                retList.Add(model);
            }
            // Reached only for a null or empty input, so the footer always has exactly one row,
            // holding just the label when there is nothing to sum.
            if (retList.Count == 0)
            {
                DYKTDetailDTO model = new DYKTDetailDTO();
                model.item_no = "合计";
                retList.Add(model);
            }
            return retList;
        }



        /// <summary>
        /// Reads dBranchNo and branchNo from queryParams, with empty strings when missing, and
        /// fills one item's price from the scheme price and its sale_price from price code "2" at
        /// stockNo.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            string dBranchNo;
            string branchNo;
            dBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");
            branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");

            // 获取商品原价和折后价
            List<PriceDTO> priceLst = GetSchemePrice(new List<string> { item.item_no }, branchNo, dBranchNo, curBranchNo);

            //售价
            var salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            // Each field is set only when its lookup returned something; otherwise it keeps its
            // prior value.
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }

            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
        }

        /// <summary>
        /// Scanning uses the same filter expressions as the base query with no additions.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Prices are fetched once for the distinct item numbers rather than per row; rows sharing
        /// an item number receive the same values.
        /// </summary>
        public override void CompletePriceInfo(List<DYKTDetailDTO> items, string stockNo, Dictionary<string, object> queryParams,string curOperId, string curBranchNo)
        {
            string dBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? queryParams["dBranchNo"] : "");
            string branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            List<string> detailItemNoLst = items.Select(p => p.item_no).Distinct().ToList();

            List<PriceDTO> priceLst = GetSchemePrice(detailItemNoLst, branchNo, dBranchNo, curBranchNo);

            //售价
            var salePriceLst = getItemPriceBase(detailItemNoLst, stockNo, "2");

            // Every row's item number must appear in both lookup results, since First throws
            // InvalidOperationException when no entry matches.
            items.ForEach(p =>
            {
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            });
        }


        #region 自定义实现

        public bool NeedGoodOpenBranch
        {
            get { return _dySetSrv.NeedGoodOpenBranch(); }
        }

        public decimal? BranchCreditAmt(string branch_no)
        {
            return _dySetSrv.BranchCreditAmt(branch_no);
        }

        public bool DYqty
        {
            get
            {
                return _dySetSrv.DYqty();
            }
        }

        public bool CurStockDisplay
        {
            get { return _dySetSrv.CurStockDisplay(); }
        }

        public bool TargetStockDisplay
        {
            get { return _dySetSrv.TargetStockDisplay(); }
        }

        public bool ChangeSheetPrice
        {
            get { return _dySetSrv.ChangeSheetPrice(); }
        }

        public int QueryDayRange
        {
            get { return _dySetSrv.QueryDayRange(); }
        }

        /// <summary>
        /// Applies the stock and bundle rule and the discontinued flag; the status check done by
        /// CheckItemIsValid is not applied here.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // An item passes when it is not discontinued and either manages stock or is bundled.
            List<InnerItemInfo> retItems =
                items.Where(
                    e =>
                        e.sale_flag != "2" &&
                        (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return retItems;
        }

        /// <summary>
        /// Checks run in a fixed order and only the first failure's message is returned; for
        /// example status "1", item_stock "0" and combine_sta "0" fail the second check, while an
        /// item with status "0" reports the first message whatever its other flags.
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
        /// Builds an HTML receipt table and stores it in printDto.content; text taken from the
        /// sheet is HTML-encoded before insertion.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, DYKTMasterDTO master, List<DYKTDetailDTO> details)
        {
            #region 创建打印内容

            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            strBuilder.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">----------------------------------------</td></tr>");
            // sheet_no, branch_name and d_branch_name are trimmed, so each must be non-null;
            // sup_name alone falls back to an empty string.
            strBuilder.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">要货分店:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">供应商:" + WebUtility.HtmlEncode(master.sup_name ?? "" )+ "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">发货分店:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");
            // An empty value is printed when work_date is null.
            strBuilder.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-----------------------------------------</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">");
            strBuilder.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            strBuilder.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            // Each line quantity is rounded to two decimals before it is added, so the total
            // matches the printed lines; 1.236 and 2.004 print as 1.24 and 2.00 and total 3.24.
            decimal qty = 0;
            //出一行订单明细
            foreach (DYKTDetailDTO d in details)
            {
                // item_no and item_name are trimmed, so every detail needs both set; a null
                // real_qty converts to 0.
                strBuilder.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(d.item_no.Trim()) + "/</td></tr>");
                strBuilder.Append("<tr><td>" + WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                qty += Math.Round(Convert.ToDecimal(d.real_qty), 2);

            }
            strBuilder.Append("</table>");
            strBuilder.Append("</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------</td></tr>");
            strBuilder.Append("<tr><td>合计:</td><td align=\"right\">" + qty.ToString() + "&nbsp;</td></tr>");
            strBuilder.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            strBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            strBuilder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            strBuilder.Append("</table>");

            #endregion

            printDto.content = strBuilder.ToString();
        }

        /// <summary>
        /// Starts from the base key selector and replaces it only for the two class columns; every
        /// other order value keeps the base choice.
        /// </summary>
        protected override Func<DYKTDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            Func<DYKTDetailDTO, object> orderby = base.CreateDetailDTOOrderBy(order);

            switch (order)
            {
                case "item_clsname":
                    orderby = (DYKTDetailDTO e) => e.item_clsname;
                    break;
                case "item_clsno":
                    orderby = (DYKTDetailDTO e) => e.item_clsno;
                    break;
                  
            }
            return orderby;
        }

        public override List<DYKTItemDTO> LoadSelectItems(string type, string id, string stockNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex,
            int? pageSize, out int total)
        {
            List<DYKTItemDTO> itemLst = new List<DYKTItemDTO>();
            total = 0;
            string sql = string.Empty;
            // The selection type picks the SQL builder for class, brand or supplier items, using
            // id as the matching number.
            switch (type)
            {
                case "cls": sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand": sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply": sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;

                default:
                    break;
            }

            // A missing itemNo becomes an empty string; without exact matching it is wrapped in
            // percent signs, so an empty filter becomes "%%".
            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : null);
            bool isExactMatch = dicQueryParams.ContainsKey("isItemExactMatch")
                ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"])
                : false;
            if (!isExactMatch)
            {
                itemNo = "%" + itemNo + "%";
            }
            List<DYKTItemDTO> dataLst = null;

            // The cache key is built from the item filter after the % wrapping, the id, the type
            // and stockNo. A key does not include the sort or the query params, so two callers
            // with the same filter, id, type and stockNo share one cached list.
            if (_cache.Get("DY_" + itemNo + "_" + id + "_" + type + "_" + stockNo + "_ItemListCache") != null)
            {
                //说明缓存里已有数据
                dataLst = _cache.Get("DY_" + itemNo + "_" + id + "_" + type + "_" + stockNo + "_ItemListCache") as List<DYKTItemDTO>;
            }

            if (dataLst == null)
            {
                string sortBy = "item_no";
                string order = "";
                // When a sort key is present an order key must also be present, since the indexer
                // throws KeyNotFoundException otherwise.
                if (dicQueryParams.ContainsKey("sort"))
                {
                    sortBy = dicQueryParams["sort"] == null
                        ? "item_no"
                        : Convert.ToString(dicQueryParams["sort"]);
                    order = dicQueryParams["order"] == null ? "" : ((dynamic)dicQueryParams["order"]).ToObject<string>();
                }
                // The SQL receives stockNo as @branchno and the possibly wrapped item filter as
                // @itemno.
                List<SqlParameter> sqlParams = new List<SqlParameter>() {
                    new SqlParameter("@branchno",stockNo),
                    new SqlParameter("@itemno",itemNo)
                };
                dataLst =
                    (this.Repository.Database.SqlQuery<DYKTItemDTO>(sql,
                        sqlParams.ToArray())).ToList();
                //缓存
                _cache.Add("DY_" + itemNo + "_" + id + "_" + type + "_" + stockNo + "_ItemListCache", dataLst);
            }
            else
            {
                //清空
                _cache.Remove("DY_" + itemNo + "_" + id + "_" + type + "_" + stockNo + "_ItemListCache");
            }

            // Rows pass through Convert2ItemDTO_New whether they came from the cache or the
            // database.
            dataLst = Convert2ItemDTO_New(dataLst);
            // total is the count of all converted rows, which are all returned; it stays 0 when
            // the list is null or empty.
            if (dataLst != null && dataLst.Count > 0)
            {
                total = dataLst.Count;
                itemLst.AddRange(dataLst);
            }
            return itemLst;
        }

        /// <summary>
        /// Read from the setting service on every access, like the other setting properties.
        /// </summary>
        public bool OnlyShowAreaBranch
        {
            get { return _dySetSrv.OnlyShowAreaBranch(); }
        }
    }
}
