/*
 * Fills a ReferenceInfoDTO for one item with purchase, sale and scheme prices, supplier price
 * limits, the latest approved receipt and branch stock, and renders an HTML receipt for POS
 * printing. The three Update overrides each read branchNo (and, for prices, supplyNo) from
 * queryParams and write straight into the DTO passed in, so the caller decides their order.
 * CreatePosPrintContent builds a nested HTML table from the master and detail DTOs. It stores the
 * markup on printDto.content rather than returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 采购业务应用服务
    /// </summary>
    public partial class ZIAppService
    {
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, Object> queryParams)
        {
            // If the key is missing, the value becomes an empty string, so the lookups below still
            // run with "" as the branch.
            string branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            string supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "");
            // Each price lookup is given a one-item list, and only the first returned entry is
            // used.
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> ValidPriceDTOList = GetValidPrice(branchNo, supplyNo, new List<string> { obj.item_no });
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO> listSalePrice = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");

            // The query is deferred, so it is sent to the database twice: once by Any() and once
            // by First().
            var supplyFLagS = this.Repository.t_bd_supcust_item.Where(r => r.item_no == obj.item_no && r.supcust_no == supplyNo && r.supcust_flag == "S");
            List<EVMETOR.ESHOP5.Domain.Common.Contract.PriceDTO>  listContractPrice = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "X");
            // If a price list is empty, price, sale_price and scheme_price keep whatever values
            // obj already had. The supplier fields below are instead reset to 0.
            if (ValidPriceDTOList.Any())
            {
                obj.price = ValidPriceDTOList.First().price;
            }
            if (listSalePrice.Any())
            {
                obj.sale_price = listSalePrice.First().price;
            }

            if (listContractPrice.Any())
            {
                obj.scheme_price = listContractPrice.First().price;
            }

            if (supplyFLagS.Any())
            {
                var bitem = supplyFLagS.First();
                obj.bottom_price = bitem.bottom_price;
                obj.top_price = bitem.top_price;
                obj.last_price = bitem.last_price;
                obj.supcust_contract_price = bitem.appointed_price;
            }
            else
            {
                // Zeroing these fields means a supplier with no matching flag "S" row never shows
                // limits left over from an earlier fill of the same DTO.
                obj.bottom_price = 0;
                obj.top_price = 0;
                obj.last_price = 0;
                obj.supcust_contract_price = 0;
            }
            // Picks the most recent approved ZI sheet line for this item in the requested branch,
            // ordered by work_date descending.
            string sql = @"select top 1 b.real_qty,b.valid_price,a.work_date  from t_zm_sheet_master a  with(nolock)
						left join t_zm_sheet_detail b with(nolock)  on  a.sheet_no=b.sheet_no

						where b.item_no=@item_no and a.approve_flag='1'  and trans_no='ZI'  and a.branch_no = @branch_no

						order by a.work_date desc ";

            // Null item or branch numbers are passed as empty strings so each parameter always
            // carries a value.
            List<RefInfoDto> outList = Repository.Database.SqlQuery<RefInfoDto>(sql, new SqlParameter("@item_no", obj.item_no ?? ""), new SqlParameter("@branch_no", branchNo ?? "")).ToList();
            // When no approved sheet exists, last_qty, last_valid_price and last_date are left
            // unchanged.
            if (outList.Count>0)
            {
                var firstplan = outList.FirstOrDefault();
                obj.last_qty = firstplan.real_qty;
                obj.last_valid_price = firstplan.valid_price;
                obj.last_date = firstplan.work_date;
            }
        }
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, Object> queryParams)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            // Stock is read for the branch taken from queryParams, not for loginBranchNo.
            obj.stock_qty = this.getBranchStockQty(obj.item_no, branchNo);
        }


        public override void UpdateUncollectedForReferenceInfo(ReferenceInfoDTO obj, string BranchNo, string itemNo, System.Collections.Generic.Dictionary<string, object> queryParams)
        {
            // Sets uncollected to zero whatever branch, item or parameters are supplied.
            obj.uncollected = 0;
        }

        public override void CreatePosPrintContent(EVMETOR.ESHOP5.Application.Core.PosPrintDTO printDto, ZIMasterDTO master, List<ZIDetailDTO> details)
        {
            // The system value purchase_kcsl defaults to "0". Only "1" switches the receipt to the
            // three-column layout with a stock column.
            bool isSumQty = _sysSrv.GetSystemValByVarId("purchase_kcsl", "0", true) == "1";
            EVMETOR.ESHOP5.Application.Common.CommonAppService commonAppService = new CommonAppService();
            // Only the first four characters of branch_no are checked. A branch_no shorter than
            // four characters makes Substring throw before any markup is built.
            var isSupVisible = commonAppService.branchIsSupVisible(master.branch_no.Substring(0, 4));
            if (!isSupVisible)
            {
                // The masked name still passes through Trim and HtmlEncode below, like a real
                // name.
                master.sup_name = "****";
            }
            var builder = new System.Text.StringBuilder();
            builder.Append("<table border=\"0\"   class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            builder.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">直配收货单</td></tr>");
            builder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">No:" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">订单号:" + (master.voucher_no == null ? "" : System.Net.WebUtility.HtmlEncode(master.voucher_no)) + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">供应商:" + System.Net.WebUtility.HtmlEncode(master.sup_name.Trim()) + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">收货仓库:" + System.Net.WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // work_date is nullable. An empty value prints as an empty audit time instead of
            // throwing.
            builder.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date.HasValue ? master.work_date.ToString() : "") + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">");
            builder.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            // The header row must match the detail rows below. It has two columns when stock is
            // off and three when it is on.
            if (!isSumQty)
            {
                builder.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            }
            else
            {
                builder.Append("<tr><td style=\"width:50%\">货号/品名</td><td  style=\"width:20%\" align=\"right\">数量</td><td  style=\"width:30%\" align=\"right\">库存数量</td></tr>");
            }
            decimal total_qty = new decimal(0);
            decimal total_amt = new decimal(0);
            foreach (var detail in details)
            {
                if (!isSumQty)
                {
                    builder.AppendFormat("<tr><td colspan=\"2\">{0}/{1}</td></tr>", System.Net.WebUtility.HtmlEncode(detail.item_no.Trim()), System.Net.WebUtility.HtmlEncode(detail.item_name.Trim()));
                    builder.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim());
                }
                else
                {
                    builder.AppendFormat("<tr><td colspan=\"3\">{0}/{1}</td></tr>", System.Net.WebUtility.HtmlEncode(detail.item_no.Trim()), System.Net.WebUtility.HtmlEncode(detail.item_name.Trim()));
                    builder.AppendFormat("<tr><td></td><td colspan=\"1\" align=\"right\">{0}</td><td colspan=\"1\" align=\"right\">{1}</td></tr>", Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim(), 0);
                }
                // Totals add the per-line values after rounding, not the raw values. For example,
                // two lines of 1.004 each round to 1.00, so the total is 2.00 rather than 2.008
                // rounded to 2.01.
                total_qty += Math.Round(Convert.ToDecimal(detail.real_qty), 2);
                total_amt += Math.Round(Convert.ToDecimal(detail.sub_amt), 2);
            }
            builder.Append("</table>");
            builder.Append("</td></tr>");
            builder.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // The summary rows belong to the outer two-column table, so they look the same in both
            // layouts.
            builder.Append("<tr><td>合计:</td><td align=\"right\">" + total_qty.ToString() + "</td></tr>");
            builder.Append("<tr><td>金额合计:</td><td align=\"right\">" + total_amt.ToString() + "</td></tr>");
            builder.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            builder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            builder.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            builder.Append("</table>");
            // The finished markup is stored on the DTO the caller passed in, and nothing is
            // returned.
            printDto.content = builder.ToString();
        }
    }
}
