using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Linq.Expressions;
using System.Net;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Stm
{
    [BaseAdditionalAttribute("KOGrid", "KOSheet")]
    public partial class KOAppService : BaseBusinessAppService<KOMasterDTO, KODetailDTO, KOOrderDTO, KOItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region 字段、属性
        /// <summary>
        /// Created in the constructor, so each service instance holds its own settings object.
        /// </summary>
        private IKOSetting _koSetSrv;
        private Domain.Common.Contract.ISheetNoService _sheetNoSrv;

        #endregion

        #region 构造方法

        /// <summary>
        /// The base class receives a new KOValidator, and the Validator property later reads it
        /// back through SheetValidator, so the two must stay in step.
        /// </summary>
        public KOAppService()
            : base(new KOValidator())
        {
            _koSetSrv = new KOSetting();
            _sheetNoSrv = new SheetNoService();
        }
        #endregion

        #region 虚方法

        /// <summary>
        /// Casts the validator held by the base class; the cast relies on the object passed to the
        /// base constructor implementing IKOValidator.
        /// </summary>
        protected virtual IKOValidator Validator { get { return (IKOValidator)SheetValidator; } }

        #endregion

        #region 数据保存



        #endregion

        #region 数据读取方法

        /// <summary>
        /// Only a query whose "type" parameter equals "0" gets the base class's branch-area
        /// conditions. A missing key or any other value returns an empty list.
        /// </summary>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var returnLst = new List<Expression<Func<t_bd_branch_area, bool>>>();
            // The stored value is read dynamically and must expose ToObject<string>(); when the
            // key is absent the type is an empty string and fails the check below.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            if ("0".Equals(type))
            {
                returnLst.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return returnLst;
        }
        #endregion

        #region 导出EXCEL
        /// <summary>
        /// Returns a fresh DTO and copies nothing from the master entity.
        /// </summary>
        protected override KOMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new KOMasterDTO();
        }
        /// <summary>
        /// 生成导出EXCEL的文件名(明细)
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // The base name is kept whole and only given a prefix, so if the base returns "X" the
            // result is "领用单X".
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "领用单" + fileName;
            return fileName;
        }
        /// <summary>
        /// 生成导出EXCEL的文件名(按货号)
        /// </summary>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            // Uses the same prefix as the details export name.
            fileName = "领用单" + fileName;
            return fileName;
        }
        #endregion

        #region 公共方法



        /// <summary>
        /// Fills two prices on the reference row from two lookups. Sale price comes from the login
        /// branch with price kind "2", and price comes from the branchNo query parameter with kind
        /// "3". When a lookup returns nothing, that field keeps whatever it held before.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing branchNo key gives an empty branch number, which is still passed to the
            // lookup.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var priceLst = this.getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");

            var inCostPriceLst = this.getItemPriceBase(new List<string> { obj.item_no }, branchNo, "3");

            if (inCostPriceLst.Any())
            {
                // Only the first returned entry is used, even if the lookup yields several.
                obj.price = inCostPriceLst.First().price;
            }
            if (priceLst.Any())
            {
                obj.sale_price = priceLst.First().price;
            }
        }
        /// <summary>
        /// Stock quantity comes from the branch named in the query parameters, not from the login
        /// branch; a missing key passes an empty branch number.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The direct cast requires a "loginBranchNo" entry holding a string. A missing key
            // throws KeyNotFoundException and a non-string value throws InvalidCastException.
            string stockNo = (string)queryParams["loginBranchNo"];
            // The login branch is passed as the stock branch, after the destination and source
            // branches.
            var temp = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, stockNo);
            return temp;
        }
        /// <summary>
        /// Builds the single totals row shown under the grid. Every listed field is summed over all
        /// details, with null counted as zero. For example, real_qty values 2, null and 3.5 give
        /// 5.5. The row is labelled "合计" in item_no.
        /// </summary>
        public override List<KODetailDTO> GetFooterDTO(List<KODetailDTO> details)
        {
            var footers = new List<KODetailDTO>();
            if (details != null && details.Count > 0)
            {
                // Prices are summed the same way as quantities and amounts.
                decimal large_qty_sum = 0, realQtySum = 0, sub_amt_sum = 0, sale_total_sum = 0, tax_amt_sum = 0, sale_price = 0, cost_price = 0, cost_amt = 0;
                foreach (var item in details)
                {
                    large_qty_sum += item.large_qty.GetValueOrDefault();
                    realQtySum += item.real_qty.GetValueOrDefault();
                    sub_amt_sum += item.sub_amt.GetValueOrDefault();
                    sale_total_sum += item.sale_total.GetValueOrDefault();
                    tax_amt_sum += item.tax_amt.GetValueOrDefault();
                    sale_price += item.sale_price.GetValueOrDefault();
                    cost_price += item.cost_price.GetValueOrDefault();
                    cost_amt += item.cost_amt.GetValueOrDefault();
                }
                KODetailDTO footerDto = new KODetailDTO();
                footerDto.item_no = "合计";
                footerDto.large_qty = large_qty_sum;
                footerDto.real_qty = realQtySum;
                footerDto.sub_amt = sub_amt_sum;
                footerDto.sale_total = sale_total_sum;
                footerDto.tax_amt = tax_amt_sum;
                footerDto.sale_price = sale_price;
                footerDto.cost_price = cost_price;
                footerDto.cost_amt = cost_amt;

                footers.Add(footerDto);
            }
            // Reached only when details is null or empty; the grid still gets a labelled footer,
            // with all numeric fields left at their defaults.
            if (footers.Count == 0)
            {
                KODetailDTO footerDto = new KODetailDTO();
                footerDto.item_no = "合计";
                footers.Add(footerDto);
            }
            return footers;
        }


        /// <summary>
        /// Entering an item, scanning, selecting and importing all share CreateBaseWhereExpr, so a
        /// filter added there applies to all four paths.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// Returns an empty list, so these lookups add no conditions of their own.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> whereExpr = new List<Expression<Func<InnerItemInfo, bool>>>();
            return whereExpr;
        }

        #endregion

        /// <summary>
        /// Builds a narrow HTML receipt and stores it in printDto.content. Width, font size and
        /// title height come from printDto. Text values from the sheet are HTML-encoded before
        /// insertion. Each detail takes two rows: the item number, then the name with its quantity.
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, KOMasterDTO master, List<KODetailDTO> details)
        {
            var sbHtml = new StringBuilder();
            sbHtml.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sbHtml.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sbHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // Trim is called directly on sheet_no and branch_name, so both must be non-null here.
            sbHtml.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sbHtml.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // A missing work date prints as an empty field rather than a default date.
            sbHtml.Append("<tr><td  colspan=\"2\">审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "</td></tr>");
            sbHtml.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sbHtml.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sbHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sbHtml.Append("<tr><td  colspan=\"2\">");
            sbHtml.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sbHtml.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal totalCount = 0;
            // Each item_no and item_name is trimmed, so both must be non-null for every detail.
            foreach (var item in details)
            {
                sbHtml.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(item.item_no.Trim()) + "/</td></tr>");
                // Convert.ToDecimal turns a null quantity into 0. Math.Round with two places uses
                // banker's rounding, so 1.005 prints as 1.00.
                sbHtml.Append("<tr><td>" + WebUtility.HtmlEncode(item.item_name.Trim()) + "</td><td align=\"right\">" + (Math.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim()) + "</td></tr>");
                // The total adds the rounded quantities, so it always matches the sum of the
                // printed lines.
                totalCount = totalCount + Math.Round(Convert.ToDecimal(item.real_qty), 2);
            }
            sbHtml.Append("</table>");
            sbHtml.Append("</td></tr>");
            sbHtml.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The trailing non-breaking space keeps the total from sitting flush against the right
            // edge.
            sbHtml.Append("<tr><td>合计:</td><td align=\"right\">" + totalCount.ToString() + "&nbsp;</td></tr>");
            sbHtml.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sbHtml.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sbHtml.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sbHtml.Append("</table>");
            printDto.content = sbHtml.ToString();
        }

        #region 组合商品拆分


        /// <summary>
        /// Checks run in a fixed order, and the first failure sets msg and returns false. Status
        /// must be "1". The item must manage stock or be a combined item, so item_stock "0" with
        /// combine_sta "1" still passes. A sale_flag of "2" rejects the item even after the other
        /// checks pass.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许进行库存调整！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生库存调整业务！", item.item_no);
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
        /// Maps a looked-up item to the item DTO. Purchase spec and tax fill spec and tax, and
        /// avg_cost becomes cost_price. Quantities and amounts start at zero, so callers fill them
        /// in.
        /// </summary>
        protected override KOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var itemDTO = new KOItemDTO()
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
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,

                real_qty = 0,
                large_qty = 0,
                cost_amt = 0,
                sale_amt = 0,

                box_conn_qty = item.box_conn_qty
            };
            return itemDTO;
        }

        /// <summary>
        /// Builds a new detail line with the same field mapping as Convert2ItemDTO. The line also
        /// starts with zero quantities, amounts and tax, and an empty memo.
        /// </summary>
        protected override KODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var dto = new KODetailDTO()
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
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                product_area = item.product_area,
                valid_days = item.valid_days,
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                stock_qty = item.stock_qty,
                box_conn_qty = item.box_conn_qty
            };
            return dto;
        }




        /// <summary>
        /// Prepares one item for display. Price info is completed first and category names second,
        /// so the conversion copies the filled-in values. The DTO then goes through the fresh-item
        /// settings and RefreshItemDTO before it is returned.
        /// </summary>
        private KOItemDTO getItemsEx(string shopNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, KOItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            //取价格信息
            this.CompletePriceInfo(item, shopNo, queryParams, curOperId, curBranchNo);
            //完善品类另卡名称
            this.CompleteProCodeName(item);
            itemDTO = Convert2ItemDTO(item);
            if (!string.IsNullOrEmpty(discount))
            {
                // A non-empty discount must be numeric text, because Convert.ToDecimal throws
                // FormatException otherwise.
                item.num1 = Convert.ToDecimal(discount);
            }
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            // Runs after FreshItem, so it sees the DTO with the fresh-item changes already
            // applied.
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        #endregion
    }
}
