/*
 * Specializes the generic master/detail business service for stock sheets with a sending and a
 * receiving branch. It supplies the hooks the base class calls for save, approval, item lookup,
 * pricing, export naming and receipt printing. Item data flows from DistinctInnerItemInfo through
 * the price completers and CompleteItemClsInfo into item or detail DTOs, whose sub_amt is
 * recomputed as a price times real_qty. Costs come from the branch in the dBranchNo parameter and
 * sale prices from type "2" prices at the stock branch, while reference lookups try price type "3"
 * before "0". Branch numbers read from the query dictionary fall back to an empty string when
 * their key is missing, except loginBranchNo in GetSchemePrice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Transactions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;


namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO
        , t_im_sheet_master, t_im_sheet_detail>
    {



        /// <summary>
        /// Recomputes each detail's sub_amt from valid_price times real_qty, with nulls counted as
        /// zero, so valid_price 2.5 and real_qty 4 give 10, and a null real_qty gives 0.
        /// FreshDeatil and FreshItem use price instead of valid_price.
        /// </summary>
        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var d in details)
            {
                d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            }
            // Runs after the loop so the base save receives the recomputed amounts.
            base.BeforeNewSave(master, details, operId, branchNo);
        }








        /// <summary>
        /// Copies work_date and time_stamp from the approved master, sets the approver to the
        /// current operator and marks the DTO approved; other DTO fields keep their values.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(IOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Returns a blank DTO; no field of master is copied here.
        /// </summary>
        protected override IOMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new IOMasterDTO();
        }

        /// <summary>
        /// Prefixes the base export name with a fixed sheet-type label.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var r = base.GenerateItemDetailsExportFileName(sheetNo);
            r = "转仓单" + r;
            return r;
        }

        /// <summary>
        /// Uses the same label prefix as the item-details export name.
        /// </summary>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            var r = base.GenerateItemNoExportFileName(sheetNo);
            r = "转仓单" + r;
            return r;
        }

        /// <summary>
        /// Looks up a type "3" price for the item in the branchNo parameter and falls back to type
        /// "0" when that lookup has no row or a price that is not positive. For example, type "3"
        /// giving 0 and type "0" giving 12.5 yields 12.5. If neither lookup has a row, the price
        /// stays 0. loginBranchNo is not consulted.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            var l = getItemPriceBase(new List<string> { obj.item_no }, branchNo, "3");

            // The price is reset first so a value already on obj cannot survive when no price row
            // exists.
            obj.price = 0;
            if (l.Any())
            {
                obj.price = l.First().price;
            }

            // A positive type "3" price ends the lookup; zero or negative prices fall through to
            // type "0".
            if (obj.price > 0) return;

            l = getItemPriceBase(new List<string> { obj.item_no }, branchNo, "0");
            if (l.Any())
            {
                obj.price = l.First().price;
            }
        }

        /// <summary>
        /// Fills two stock figures for the same item from two branches read from queryParams. A
        /// missing key queries with an empty branch number.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // 查询仓库的库存
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            // The stock for fromBranchNo goes into other_stock, while the branchNo stock goes into
            // stock_qty.
            var fromBranchNo = Convert.ToString(queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "");
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }

        /// <summary>
        /// Only a type of "0" gets the base branch-area expressions; any other or missing type
        /// returns an empty list.
        /// </summary>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {

            var r = new List<Expression<Func<t_bd_branch_area, bool>>>();

            // The value is read through dynamic ToObject<string>, so it must be an object with
            // that method, such as a Json.NET JToken. A plain string value fails at runtime with a
            // binder error.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            if ("0".Equals(type))
            {
                r.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }

            return r;
        }

        /// <summary>
        ///  获取方案价格 
        /// </summary>
        /// <param name="toBranchNo"></param>
        /// <param name="fromBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // loginBranchNo is indexed directly, so a missing key throws KeyNotFoundException, and
            // a non-string value fails the cast.
            var loginBranchNo = (string)queryParams["loginBranchNo"];
            // The base overload takes itemNos first, then the destination and the source branch.
            var priceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return priceLst;
        }

        /// <summary>
        /// Builds one totals row whose item_no holds a fixed label. It sums large_qty, real_qty,
        /// sub_amt, sale_total and tax_amt with nulls as zero, so real_qty values of 3, null and 2
        /// total 5.
        /// </summary>
        public override List<IODetailDTO> GetFooterDTO(List<IODetailDTO> details)
        {
            var footers = new List<IODetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal decLarge = 0;
                decimal decReal = 0;
                decimal decAmt = 0;
                decimal decSaleTotal = 0;
                decimal decTaxTotal = 0;

                foreach (IODetailDTO d in details)
                {
                    decLarge += d.large_qty.GetValueOrDefault(0);
                    decReal += d.real_qty.GetValueOrDefault(0);
                    decAmt += d.sub_amt.GetValueOrDefault();
                    decSaleTotal += d.sale_total.GetValueOrDefault();
                    decTaxTotal += d.tax_amt.GetValueOrDefault();
                }
                var footer = new IODetailDTO();
                footer.item_no = "合计";
                footer.large_qty = decLarge;
                footer.real_qty = decReal;
                footer.sub_amt = decAmt;
                footer.sale_total = decSaleTotal;
                footer.tax_amt = decTaxTotal;
                footers.Add(footer);
            }

            // Null or empty details still produce one totals row with only the label set, so the
            // result always has exactly one row.
            if (footers.Count == 0)
            {
                var footer = new IODetailDTO();
                footer.item_no = "合计";
                footers.Add(footer);
            }

            return footers;
        }

        /// <summary>
        /// Item entry, scan and import all delegate to CreateBaseWhereExpr, which returns an empty
        /// list.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Sets price from the first average-cost row for the branch in dBranchNo and sale_price
        /// from the first type "2" price row for stockNo. A lookup with no rows leaves that field
        /// unchanged.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var dBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "");
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            var priceLst = GetAvgCost(new List<string> { item.item_no }, dBranchNo);
            var salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }

        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Batch form of the single-item overload: it runs one cost query and one sale-price query
        /// for all item numbers, then matches rows back by item_no. Duplicate item numbers in items
        /// each receive the first matching row.
        /// </summary>
        public override void CompletePriceInfo(List<IODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = items.Select(p => p.item_no).ToList();
            var dBranchNo = Convert.ToString(queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "");
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            // Costs here come from dBranchNo, the same key the single-item overload reads them
            // from; both keys are read from queryParams, so changing either lookup changes
            // which branch's cost fills the grid.
            var priceLst = GetAvgCost(itemNos, dBranchNo);
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            items.ForEach(p =>
            {
                // An item without a cost row for dBranchNo, or without a price row of type "2"
                // for stockNo, keeps its current value, as in the single-item overload.
                if (priceLst.Any(s => s.item_no == p.item_no))
                    p.price = priceLst.First(s => s.item_no == p.item_no).price;
                if (salePriceLst.Any(s => s.item_no == p.item_no))
                    p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
            });
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fixed at true for every instance of this service.
        /// </summary>
        public override bool ImportChoose
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds a new empty list on each call without reading dicQueryParams, so this class adds
        /// no item conditions.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var whereLst = new List<Expression<Func<InnerItemInfo, bool>>>();
            return whereLst;
        }

        /// <summary>
        /// Writes an HTML receipt into printDto.content. It holds a header with the sheet number,
        /// the sending and receiving branch names, the approval time and the people, then a nested
        /// two-column item table, then the quantity total, the memo and two signature rows. Master
        /// and detail text is HTML-encoded, while printDto width, font size, title height and title
        /// are inserted as given.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, IOMasterDTO master, List<IODetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // Trim is called on sheet_no, branch_name, d_branch_name, item_no and item_name, so a
            // null in any of them throws NullReferenceException.
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调入:" + WebUtility.HtmlEncode(master.d_branch_name.Trim()) + "</td></tr>");

            // An unset work_date prints an empty time instead of a default date.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");

            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");

            // The total adds the same rounded quantities that are printed, so it equals the sum of
            // the shown lines. Math.Round rounds half to even: 1.005 prints 1.00 and 2.015 prints
            // 2.02, for a total of 3.02. A null real_qty converts to 0.
            decimal DecQtyTotal = 0;
            foreach (var d in details)
            {
                // The item number sits on its own full-width row followed by a slash, and the name
                // and quantity go on the next row.
                sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(d.item_no.Trim()) + "/" + "</td></tr>");
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(d.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(d.real_qty), 2).ToString().Trim() + "</td></tr>");
                DecQtyTotal += Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }

            sb.Append("</table>");
            sb.Append("</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + DecQtyTotal.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");

            printDto.content = sb.ToString();
        }

        /// <summary>
        /// Keeps items whose sale_flag is not "2" and that are either stock-managed (item_stock
        /// "1") or combined (combine_sta "1"). This matches the last two checks of CheckItemIsValid
        /// but not its status check.
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var r = items.Where(e => e.sale_flag != "2"
                   && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return r;
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure, so msg gives one reason
        /// only. For example, an item with status "1", item_stock "0", combine_sta "1" and
        /// sale_flag "2" fails on the sale_flag check.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许发生仓库业务！", item.item_no);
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
        /// Maps purchase_spec and purchase_tax to spec and tax, and avg_cost to cost_price. price
        /// and sale_price carry whatever the price completers set before the call.
        /// </summary>
        protected override IOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var r = new IOItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,

                item_clsno = item.item_clsno,
                item_clsname = item.item_clsname,

                item_price = item.item_price,

                spec = item.purchase_spec,
                tax = item.purchase_tax,

                unit_no = item.unit_no,

                // 特征码
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,

                stock_type = item.stock_type,

                price = item.price,
                cost_price = item.avg_cost,
                // 售价
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty

            };

            return r;
        }

        /// <summary>
        /// Mirrors Convert2ItemDTO, except that quantities, amounts and tax start at zero, memo
        /// starts empty, and valid_days and stock_qty are not copied.
        /// </summary>
        protected override IODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {


            var detailDto = new IODetailDTO();
            detailDto.item_no = item.item_no;
            detailDto.item_name = item.item_name;
            detailDto.item_subno = item.item_subno;
            detailDto.item_supcust = item.item_supcust;
            detailDto.item_rem = item.item_rem;
            detailDto.item_size = item.item_size;

            detailDto.item_clsno = item.item_clsno;
            detailDto.item_clsname = item.item_clsname;

            detailDto.spec = item.purchase_spec;
            detailDto.tax = item.purchase_tax;

            detailDto.unit_no = item.unit_no;

            detailDto.item_price = item.item_price;
            // 特征码
            detailDto.pro_code1 = item.pro_code1;
            detailDto.pro_code2 = item.pro_code2;
            detailDto.pro_code3 = item.pro_code3;
            detailDto.pro_code4 = item.pro_code4;
            detailDto.pro_code5 = item.pro_code5;
            detailDto.pro_code6 = item.pro_code6;

            detailDto.stock_type = item.stock_type;
            detailDto.product_area = item.product_area;

            detailDto.large_qty = 0;
            detailDto.real_qty = 0;
            detailDto.sale_price = item.sale_price;

            detailDto.price = item.price;
            detailDto.cost_price = item.avg_cost;
            detailDto.sub_amt = 0;
            detailDto.sale_total = 0;
            detailDto.tax_amt = 0;
            detailDto.memo = "";

            // Looks up the class name again from the database and overwrites the value copied
            // above; the lookup also writes item_clsname back onto item.
            CompleteItemClsInfo(item);
            detailDto.item_clsname = item.item_clsname;

            return detailDto;
        }

        /// <summary>
        /// 刷新明细价格信息和金额信息
        /// </summary>
        /// <param name="d">待刷新的明细DTO</param>
        /// <param name="bFreshItem">是否刷新明细里的商品信息，新增/修改时，需要刷新</param>     
        /// <param name="decFreshAmt">刷新的实收金额</param>
        /// <param name="bFreshWgt">是否刷新重量</param>
        protected override void FreshDeatil(IODetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Only sub_amt is recomputed, as price times real_qty with nulls as zero, so price 3
            // and real_qty 2.5 give 7.5. The flag and amount arguments are not read.
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }

        /// <summary>
        /// Uses the same amount rule as FreshDeatil, applied to the item DTO.
        /// </summary>
        protected override void FreshItem(IOItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
        }

        /// <summary>
        /// Completes prices, feature code names and the class name on the source item, converts it
        /// to a DTO, then recomputes the amount and refreshes the DTO. The incoming itemDTO is
        /// replaced by the converted one.
        /// </summary>
        private IOItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo, IOItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);
            CompleteItemClsInfo(item);
            itemDTO = Convert2ItemDTO(item);
            if (!string.IsNullOrEmpty(discount))
            {
                // The discount is parsed with Convert.ToDecimal, so a non-numeric string throws
                // FormatException. It is stored on item.num1 after the DTO has already been built.
                item.num1 = Convert.ToDecimal(discount);
            }
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        /// <summary>
        /// Queries t_bd_item_cls by the trimmed class number through a SQL parameter and takes the
        /// first returned name; no match sets an empty name. A null item_clsno throws on Trim
        /// before the query runs.
        /// </summary>
        protected virtual void CompleteItemClsInfo(DistinctInnerItemInfo item)
        {
            var autoConvertItems = new List<string>();
            //补全品类的名称
            string sql = "SELECT item_clsname FROM dbo.t_bd_item_cls " +
                "WHERE item_clsno=@item_clsno";
            List<SqlParameter> paraLst = new List<SqlParameter>
                {
                    new SqlParameter ( "@item_clsno",item.item_clsno.Trim())
                };
            var name = Repository.Database.SqlQuery<string>(sql, paraLst.ToArray()).ToList();
            if (name.Count > 0)
            {
                item.item_clsname = name[0].ToString();
            }
            else
            {
                item.item_clsname = "";
            }
        }

    }
}
