/*
 * Fills a ReferenceInfoDTO in place with price, stock and price-history values for one item,
 * taking filter values from a query parameter dictionary. The price method combines four sources:
 * a valid price for the branch and supplier, a price from getItemPriceBase for the login branch, a
 * base price for the customer, and customer-item bottom, top and last prices. The stock and
 * history methods each set a single field. The first two methods turn missing keys into empty
 * strings, while the history method reads its keys directly.
 */
using EVMETOR.ESHOP5.Domain.Wsm;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using Gma.QrCodeNet.Encoding;
using System.Drawing.Imaging;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using Quartz.Util;
using Quartz.Listener;
using Quartz.Impl.Matchers;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.BLL;
using System.Web.Security;
using System.Security.Cryptography;
using System.Transactions;
namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UIAppService
    {
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key gives an empty string, and so does a null value, since
            // Convert.ToString returns an empty string for null.
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");

            var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "");
            List<PriceDTO> salePrice =  GetValidPrice(branchNo, supplyNo, new List<string>() { obj.item_no});
            List<PriceDTO> sumSalePrice = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo,"2");
            // Only the first returned price is used; when none is found, obj.price keeps whatever
            // value it already had.
            if (salePrice.Any())
            {
                obj.price = salePrice.First().price;
            }

            if (sumSalePrice.Any())
            {
                obj.sale_price = sumSalePrice.First().price;
            }

            var customerNo = Convert.ToString(queryParams.ContainsKey("customerNo") ? Convert.ToString(queryParams["customerNo"]) : "");
            var basePrice = GetBasePrice(branchNo, customerNo, new List<string>() { obj.item_no });
            if (basePrice != null && basePrice.Count > 0)
            {
                obj.base_price = basePrice.First().price;
            }

            // Only rows flagged "C" for this customer match; without a customerNo key the filter
            // looks for rows whose supcust_no is empty.
            var supcust_items = Repository.t_bd_supcust_item.Where(r => r.item_no == obj.item_no && r.supcust_no == customerNo && r.supcust_flag=="C");
            if (supcust_items.Any())
            {
                var supcust_item = supcust_items.First();
                obj.bottom_price = supcust_item.bottom_price ;
                obj.top_price = supcust_item.top_price;
                obj.last_price = supcust_item.last_price;
            }
            else
            {
                // Unlike the other prices, these three are reset to zero when no row matches, so
                // they never carry earlier values.
                obj.bottom_price = 0;
                obj.top_price = 0;
                obj.last_price = 0;
            }
        }

        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        public override void UpdateHistoryPriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Indexing throws KeyNotFoundException if a key is absent; each value is resolved at
            // runtime and must expose ToObject, as a Newtonsoft JToken does.
            string pItemNo = ((dynamic)queryParams["itemNo"]).ToObject<string>();
            string pBranchNo = ((dynamic)queryParams["branchNo"]).ToObject<string>();
            string pSupcustNo = ((dynamic)queryParams["SupcustNo"]).ToObject<string>();

            // The item comes from queryParams["itemNo"], not from obj.item_no, so the two can
            // differ.
            obj.HistoryPrice = GetHistoryPrice(pItemNo, "SO", pSupcustNo, pBranchNo);
        }
    }
}
