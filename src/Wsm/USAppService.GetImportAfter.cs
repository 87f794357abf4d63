/*
 * Completes price and amount fields on imported SSDetailDTO rows, and builds the extra
 * where-clause fragment for scan queries. GetImportAfter gathers the distinct item numbers,
 * fetches base prices once through GetBasePrice, then fills each row's price and amount fields
 * from them. RefreshImportPrice routes a single detail through the list-based CompletePriceInfo.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService

    {   
        #region 价格计算

        /// <summary>
        /// 价格信息补全方法
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="columnMaps"></param>
        /// <param name="ret"></param>
        protected override void GetImportAfter(Dictionary<string, object> dicQueryParams, List<ImportColumnMap> columnMaps, List<SSDetailDTO> ret)
        {
            // Null or empty results are left untouched and no price lookup is made.
            if (ret != null && ret.Count > 0)
            {
                List<string> lstItemNo = new List<string>();
                // Rows with a null item_no are not added to the lookup list.
                ret.ForEach(dto =>
                    {
                        // Each item number is requested once.
                        if (dto.item_no != null && !lstItemNo.Contains(dto.item_no))
                        {
                            lstItemNo.Add(dto.item_no);
                        }
                    });

                // A missing key yields an empty string, which is still passed to GetBasePrice.
                string branchNo = dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "";
                string supplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";

                List<Domain.Common.Contract.PriceDTO> prices = GetBasePrice(this,branchNo,supplyNo, lstItemNo);

                foreach (var dto in ret)
                {
                    dto.base_price = prices.First(p => p.item_no == dto.item_no).price;
                    // Only an explicit zero is replaced by the base price; a null valid_price
                    // fails this comparison and stays null.
                    if (dto.valid_price == 0)
                    {
                        dto.valid_price = prices.First(p => p.item_no == dto.item_no).price;
                    }
                    dto.orgi_price = prices.First(p => p.item_no == dto.item_no).price;
                    // Quantity is real_qty plus send_qty, with nulls counted as zero: sale_price
                    // 2, real_qty 3, send_qty 1 gives 8.
                    dto.sale_amt = (dto.sale_price ?? 0) * ((dto.real_qty ?? 0) + (dto.send_qty ?? 0));
                    // Takes the tax share out of a tax-inclusive sub_amt: 113 at tax 0.13 gives
                    // 113 × 0.13 / 1.13 = 13.
                    dto.tax_amt = (dto.sub_amt ?? 0) * (dto.tax ?? 0) / ((dto.tax ?? 0) + 1);
                    dto.orgi_amt = (dto.orgi_price ?? 0) * ((dto.real_qty ?? 0) + (dto.send_qty ?? 0));
                    dto.total_qty = (dto.real_qty ?? 0) + (dto.send_qty ?? 0);
                    // A null spec counts as 1, so com_price then equals valid_price.
                    dto.com_price = (dto.valid_price ?? 0) * (dto.spec ?? 1);
                }
            }
        }
        
        /// <summary>
        /// 刷新明细上的价格信息
        /// </summary>
        /// <param name ="detDTO">明细</param>
        /// <param name="stockNo">商品编码</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">操作员编码</param>
        /// <param name="curBranchNo">门店编码</param>
        protected void RefreshImportPrice(SSDetailDTO detDTO, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Wrapping the detail in a one-item list lets it reuse the list-based
            // CompletePriceInfo.
            var list = new List<SSDetailDTO>() { detDTO };
            CompletePriceInfo(list, stockNo, queryParams, curOperId, curBranchNo);
            detDTO = list[0];
        }
        #endregion

        /// <summary>
        /// 扫描查询需使用的where SQL
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override string GetScanDetailWhereSql(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            StringBuilder sbSql = new StringBuilder();
            // The fragment starts with "and", so it is appended to an existing where clause on
            // alias rs.
            sbSql.Append(" and( not rs.sale_flag in( '1', '2' ) ) ");
            sbSql.Append(" AND rs.SeasonalGoods ='1' ");
            // The stock filter applies only when the key is present, its value is not blank, and
            // SIConverter.TryBool reads it as true.
            if (dicQueryParams.ContainsKey("filterNonStock")
                && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString())
                && SIConverter.TryBool(dicQueryParams["filterNonStock"].ToString()))
            {
                sbSql.Append(" AND rs.stock_qty != 0 ");
            }
            return sbSql.ToString();
        }

    }
}
