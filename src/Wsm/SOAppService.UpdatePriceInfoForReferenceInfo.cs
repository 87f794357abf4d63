/*
 * Fills the price fields of one ReferenceInfoDTO for its item_no, using the branch, supplier and
 * customer numbers read from queryParams. GetValidPrice supplies price, getItemPriceBase supplies
 * sale_price (type "2") and base_price (type "1"), and the customer's row in t_bd_supcust_item
 * supplies the bottom, top, last and contract prices. Each helper gets a one-item list, so only
 * its first result is used.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Transactions;
namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService
    {
        /// <summary>
        /// 补充客户合同价、最低价、基准价、市场价、进价、售价
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key yields an empty string rather than null, so the lookups below still
            // run, with "" as the branch or supplier.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString((dynamic)queryParams["branchNo"]) : "";
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString((dynamic)queryParams["supplyNo"]) : "";

            List<PriceDTO> priceList = this.GetValidPrice(branchNo, supplyNo, new List<string>() { obj.item_no });
            List<PriceDTO> priceList_2 = this.getItemPriceBase(new List<string>() { obj.item_no }, branchNo, "2");
            // When no price is found, obj.price keeps whatever value it already had; sale_price
            // and base_price below behave the same way.
            if (priceList.Any())
            {
                obj.price = priceList.First().price;
            }
            if (priceList_2.Any())
            {
                obj.sale_price = priceList_2.First().price;
            }


            string customerNo = queryParams.ContainsKey("customerNo") ? Convert.ToString((dynamic)queryParams["customerNo"]) : "";

            // Matches rows for this item and customer with flag "C"; with an empty customerNo,
            // only rows whose supcust_no is empty can match.
            var itemCustomerPriceQuery =
                this.Repository.t_bd_supcust_item.Where(
                    r => r.item_no == obj.item_no && r.supcust_no == customerNo && r.supcust_flag == "C");

            List<PriceDTO> salePriceList = this.getItemPriceBase(new List<string>() { obj.item_no }, branchNo, "1");

            if (salePriceList.Any())
            {
                obj.base_price = salePriceList.First().price;
            }

            // Unlike the prices above, the four customer fields are reset to 0 when no row
            // matches, so earlier values are not kept.
            if (itemCustomerPriceQuery.Any())
            {
                // If several rows match, only the first is used.
                var itemCustomerPrice = itemCustomerPriceQuery.First();
                obj.bottom_price = itemCustomerPrice.bottom_price;
                obj.top_price = itemCustomerPrice.top_price;
                obj.last_price = itemCustomerPrice.last_price;
                obj.cust_contract_price = itemCustomerPrice.appointed_price;//专供价
            }
            else
            {
                //如果没有补充信息就直接设置为0
                obj.bottom_price = 0;
                obj.top_price = 0;
                obj.last_price = 0;
                obj.cust_contract_price = 0;
            }

        }



    }
}
