/*
 * Completes pricing and amounts for a scanned sales detail line, reads a special sale price into
 * reference info, and builds a totals footer row for an order list. The scan step looks up the
 * item's base price, derives its prices and amounts, then hands the filled DTO to the base
 * implementation, whose result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data;
using System.Transactions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService
    {
        /// <summary>
        /// 获取明细条码扫描返回值（销售）
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="inDto"></param>
        /// <param name="outDto"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool GetScanDetailAfter(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, SSDetailDTO inDto, out SSDetailDTO outDto, out string msg)
        {
            var itemNos = new List<string>();
            itemNos.Add(inDto.item_no);
            // The "branchNo" query value is passed as the price level; a missing key gives an
            // empty string.
            string levelId = dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "";
            dynamic supplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";
            List<PriceDTO> priceLst = GetBasePrice(levelId, supplyNo, itemNos);
            // First throws InvalidOperationException when the returned list has no entry for this
            // item.
            inDto.base_price = priceLst.First(s => s.item_no == inDto.item_no).price;
            // Only a zero valid price is replaced; a null one stays null, because null == 0 is
            // false.
            if (inDto.valid_price == 0)
            {
                inDto.valid_price = priceLst.First(s => s.item_no == inDto.item_no).price;
            }
            inDto.orgi_price = priceLst.First(s => s.item_no == inDto.item_no).price;
            // Quantity is real plus sent, nulls as 0: sale price 2.5 with 3 real and 1 sent gives
            // 10.
            inDto.sale_amt = (inDto.sale_price ?? 0) * ((inDto.real_qty ?? 0) + (inDto.send_qty ?? 0));
            // Extracts the tax already included in sub_amt: 113 at tax 0.13 gives 113 × 0.13 /
            // 1.13 = 13; a null tax gives 0.
            inDto.tax_amt = (inDto.sub_amt ?? 0) * (inDto.tax ?? 0) / ((inDto.tax ?? 0) + 1);
            inDto.orgi_amt = (inDto.orgi_price ?? 0) * ((inDto.real_qty ?? 0) + (inDto.send_qty ?? 0));
            inDto.total_qty = (inDto.real_qty ?? 0) + (inDto.send_qty ?? 0);
            // A null spec counts as 1, so com_price then equals valid_price.
            inDto.com_price = (inDto.valid_price ?? 0) * (inDto.spec ?? 1);
            outDto = inDto;
            return base.GetScanDetailAfter(dicQueryParams, curOperId, curBranchNo, inDto, out outDto, out msg);
        }

        public override void GetSpecPriceForReferenceInfo(ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            try
            {
                SqlParameter[] sqlPara = new SqlParameter[]{
                   
                    new SqlParameter("@item_no", System.Data.SqlDbType.VarChar,20),
                    new SqlParameter("@branch_no", System.Data.SqlDbType.VarChar, 8)    
                     
                     
                };
                sqlPara[0].Value = itemNo;
                // Only the first four characters are sent; a branch number shorter than four
                // throws ArgumentOutOfRangeException.
                sqlPara[1].Value = branchNo.Substring(0, 4);
                List<Decimal> lst = Repository.QueryReadUncommitted<decimal>("select dbo.fn_get_spec_price(@item_no,@branch_no)", sqlPara);
                // An empty query result yields 0.
                obj.spec_saleprice = lst.Count > 0 ? lst[0] : 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns exactly one "合计" row; for null or empty input its sheet_amt is left unset.
        /// </summary>
        public List<SSOrderDTO> GetOrderFooterDTO(List<SSOrderDTO> orders)
        {
            var lstRs = new List<SSOrderDTO>();
            if (orders != null && orders.Count > 0)
            {
                decimal sumValue = 0;
                foreach (var order in orders)
                {
                    // Null amounts count as 0: 100, null and 50 sum to 150.
                    sumValue += (order.sheet_amt ?? 0);
                }
                SSOrderDTO retorder = new SSOrderDTO();
                retorder.sheet_no = "合计";
                retorder.sheet_amt = sumValue;
                lstRs.Add(retorder);
            }
            if (lstRs.Count == 0)
            {
                SSOrderDTO retorder = new SSOrderDTO();
                retorder.sheet_no = "合计";
                lstRs.Add(retorder);
            }
            return lstRs;
        }
    }
}
