/*
 * Fills price fields for outbound-order data. A reference item's special sale price comes from a
 * SQL scalar function. A scanned detail line gets base, original and fallback prices plus derived
 * amounts before the base-class step runs. A list of orders is summed into a single footer row.
 * The three methods share no state and work only on their arguments and the repository.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using EVMETOR.ESHOP5.Domain.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 出库
    /// </summary>
    public partial class USAppService
    {
        public override void GetSpecPriceForReferenceInfo(ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            try
            {
                SqlParameter[] param = { new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 20), new SqlParameter("@branch_no", System.Data.SqlDbType.VarChar, 8) };
                param[0].Value = itemNo;
                // Only the first four characters of the branch number are passed, e.g. "00120001"
                // becomes "0012"; a branch number shorter than four characters throws
                // ArgumentOutOfRangeException.
                param[1].Value = branchNo.Substring(0, 4);
                List<decimal> lst = this.Repository.QueryReadUncommitted<decimal>("select dbo.fn_get_spec_price(@item_no,@branch_no)", param);
                // An empty result sets the special price to 0.
                obj.spec_saleprice = lst.Count > 0 ? lst[0] : 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 查询指定项目信息-出库_扫描明细_明细信息
        /// </summary>
        /// <param name="dicQueryParams">查询条件</param>
        /// <param name="curOperId ">登录人ID</param>
        /// <param name="curBranchNo">登录门店</param>
        /// <param name="inDto">前台页面传递过来的明细DTO</param>
        /// <param name="outDto">自动赋值后的明细DTO</param>
        /// <param name="msg">返回结果描述</param>
        /// <returns></returns>
        protected override bool GetScanDetailAfter(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, SSDetailDTO inDto, out SSDetailDTO outDto, out string msg)
        {
            List<string> list = new List<string>();
            list.Add(inDto.item_no);
            var dto = inDto;
            string fromBranchNo = dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "";//总店
            string supplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";//供应商

            // Prices are fetched for this one item; missing branchNo or supplyNo keys are passed
            // as empty strings.
            var priceLst = GetBasePrice(this, fromBranchNo, supplyNo, list);

            // First throws InvalidOperationException if no price row matches the item number.
            dto.base_price = priceLst.First(s => s.item_no == dto.item_no).price;
            // A null valid_price is not equal to 0, so only an explicit zero is replaced.
            if (dto.valid_price == 0)
            {
                dto.valid_price = priceLst.First(s => s.item_no == dto.item_no).price;
            }
            dto.orgi_price = priceLst.First(s => s.item_no == dto.item_no).price;
            dto.sale_amt = dto.sale_price.GetValueOrDefault() * (dto.real_qty.GetValueOrDefault() + dto.send_qty.GetValueOrDefault());
            // Extracts the tax share from a tax-inclusive sub_amt, e.g. 113 * 0.13 / 1.13 = 13.
            dto.tax_amt = dto.sub_amt.GetValueOrDefault() * dto.tax.GetValueOrDefault() / (1 + dto.tax.GetValueOrDefault());
            dto.orgi_amt = dto.orgi_price.GetValueOrDefault() * (dto.real_qty.GetValueOrDefault() + dto.send_qty.GetValueOrDefault());
            dto.total_qty = (dto.real_qty.GetValueOrDefault() + dto.send_qty.GetValueOrDefault());
            // A null spec counts as 1, e.g. valid_price 2.5 and spec 12 give 30.
            dto.com_price = (dto.valid_price.GetValueOrDefault() * dto.spec.GetValueOrDefault(1));
            outDto = inDto;
            // dto and inDto are the same object, so the caller's DTO is changed in place; the base
            // call then sets outDto and msg.
            return base.GetScanDetailAfter(dicQueryParams, curOperId, curBranchNo, inDto, out outDto, out msg);
        }

        /// <summary>
        /// 查询出库单的尾部合计行
        /// </summary>
        public List<SSOrderDTO> GetOrderFooterDTO(List<SSOrderDTO> orders)
        {
            List<SSOrderDTO> footerDTOList = new List<SSOrderDTO>();
            if (orders != null && orders.Count > 0)
            {

                decimal arvSheetAmt = 0;

                foreach (var order in orders)
                {
                    // A null sheet_amt counts as 0, so amounts 10, null and 5 total 15.
                    arvSheetAmt += order.sheet_amt.GetValueOrDefault(0);
                }

                SSOrderDTO footerDTO = new SSOrderDTO();

                footerDTO.sheet_no = "合计";
                footerDTO.sheet_amt = arvSheetAmt;

                footerDTOList.Add(footerDTO);
            }

            // A null or empty input still returns one labelled footer row with no amount.
            if (footerDTOList.FirstOrDefault() == null)
            {
                SSOrderDTO footerDTO = new SSOrderDTO();
                footerDTO.sheet_no = "合计";
                footerDTOList.Add(footerDTO);
            }

            return footerDTOList;
        }
    }
}
