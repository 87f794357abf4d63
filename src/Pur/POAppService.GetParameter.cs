/*
 * Builds the branch and item-number SQL parameters for an item lookup. The item number from the
 * query is first passed through ItemConvert. If it starts with the configured fresh-barcode
 * prefix, it then goes through FreshItemParse. Last, it is wrapped in % wildcards unless an exact
 * match was requested.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {
        public override List<SqlParameter> GetParameter(string stockNo, Dictionary<string, dynamic> queryParams)
        {
            // A missing isItemExactMatch key means a fuzzy match.
            bool isExact = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // A null or empty conversion result keeps the raw input.
            var newItemNo = this.ItemConvert(itemNo);
            if (!string.IsNullOrEmpty(newItemNo))
            {
                itemNo = newItemNo;
            }
            // An empty prefix skips fresh-barcode parsing entirely.
            var freshItemNo = this._poSetSrv.PosPluFreshNo();
            string outItemNo = freshItemNo;
            string parseItemNo = "";
            bool needRefund = false, isCoupons = false;
            decimal payAmount = 0m, discount = 0m;
            //将生鲜条码称重转换
            if (!string.IsNullOrEmpty(outItemNo) && itemNo.StartsWith(outItemNo))
            {
                FreshItemParse(outItemNo, itemNo.Trim(), out parseItemNo, out needRefund, out isCoupons, out payAmount, out discount);
                // The parsed number replaces the barcode only when needRefund is set; otherwise
                // the scanned value is kept.
                if (needRefund) itemNo = parseItemNo;
            }

            //模糊查询处理
            if (!isExact) itemNo = string.Concat("%", itemNo, "%");
            // By now itemNo carries any wildcards, so input 123 without the exact flag becomes
            // %123%.
            List<SqlParameter> paramList = new List<SqlParameter>()
            {
                new SqlParameter("@branchno",stockNo),
                new SqlParameter("@itemno",itemNo)
            };
            return paramList;
        }
    }
}
