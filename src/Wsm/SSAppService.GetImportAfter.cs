/*
 * Completes imported store sales detail rows and supplies helpers for pricing and scan filtering.
 * GetImportAfter fetches base prices for all imported item numbers in one GetBasePrice call,
 * copies them onto each row and then recomputes the row's amounts and quantities.
 * RefreshImportPrice runs the list-based CompletePriceInfo on a single detail.
 * GetScanDetailWhereSql builds extra SQL conditions for scanning details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 門店銷售模組
    /// </summary>
    public partial class SSAppService
    {
        /// <summary>
        /// 匯入後，針對匯入資料補上基本標籤與有效標籤
        /// 目的：讓匯入資料能用之後的匯入價格標籤
        /// </summary>
        /// <param name="dicQueryParams">API查詢條件</param>
        protected override void GetImportAfter(System.Collections.Generic.Dictionary<string, Object> dicQueryParams, System.Collections.Generic.List<ImportColumnMap> columnMaps, System.Collections.Generic.List<SSDetailDTO> ret)
        {
            if (ret != null && ret.Count > 0)
            {
                // A missing branchNo or supplyNo key becomes an empty string rather than failing.
                var branchNo = Convert.ToString(dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "");
                var supplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";

                //基本標籤
                var lstItemNo = new List<String>();
                ret.ForEach(dto =>
                {
                    lstItemNo.Add(dto.item_no);
                });

                // One lookup covers every row, so the price list is queried once per import.
                var priceLabels = this.GetBasePrice(branchNo, supplyNo, lstItemNo);
                foreach (var dto in ret)
                {
                    // First throws if no returned price matches the item number, so every imported
                    // item needs a price row; with duplicate matches the first one wins.
                    dto.base_price = priceLabels.First(x => x.item_no == dto.item_no).price;
                    // A zero valid price is replaced by the base price, while a null one stays
                    // null.
                    if (dto.valid_price == 0)
                    {
                        dto.valid_price = priceLabels.First(x => x.item_no == dto.item_no).price;
                    }
                    dto.orgi_price = priceLabels.First(x => x.item_no == dto.item_no).price;

                    dto.sale_amt = (dto.sale_price ?? 0) * ((dto.real_qty ?? 0) + (dto.send_qty ?? 0));
                    // Extracts tax from a tax-inclusive subtotal: sub_amt 105 with tax 0.05 gives
                    // 105 × 0.05 / 1.05 = 5.
                    dto.tax_amt = ((dto.sub_amt ?? 0) * (dto.tax ?? 0)) / ((dto.tax ?? 0) + 1);
                    dto.orgi_amt = (dto.orgi_price ?? 0) * ((dto.real_qty ?? 0) + (dto.send_qty ?? 0));
                    dto.total_qty = (dto.real_qty ?? 0) + (dto.send_qty ?? 0);
                    // Unit valid price times pack spec, with spec defaulting to 1: valid 10 and
                    // spec 12 give 120.
                    dto.com_price = (dto.valid_price ?? 0) * (dto.spec ?? 1);
                }
            }
        }

        protected void RefreshImportPrice(SSDetailDTO detDTO, string stockNo, System.Collections.Generic.Dictionary<string, Object> queryParams, string curOperId, string curBranchNo)
        {
            var retList = new List<SSDetailDTO> { detDTO };
            this.CompletePriceInfo(retList, stockNo, queryParams, curOperId, curBranchNo);
            detDTO = retList[0];
        }        

        protected override String GetScanDetailWhereSql(Dictionary<String, Object> dicQueryParams, String curOperId, String curBranchNo)
        {
            // Every condition starts with AND, so the result must follow an existing WHERE clause.
            var sqlFilter = new StringBuilder();
            //非有效狀況為「刪除」或「存貨為零or無此料號」
            sqlFilter.Append(" and( not rs.sale_flag in( '1', '2' ) ) ");
            //非節日商品
            sqlFilter.Append(" AND rs.SeasonalGoods ='0' ");

            // Stock filtering applies only when the key exists, is not blank and converts to true.
            var isFilterStock = dicQueryParams.ContainsKey("filterNonStock")
                && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString())
                && SIConverter.TryBool(dicQueryParams["filterNonStock"]);
            if (isFilterStock)
            {
                sqlFilter.Append(" AND rs.stock_qty != 0 ");
            }
            return sqlFilter.ToString();
        }
    }
}
