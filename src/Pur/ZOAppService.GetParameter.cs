/*
 * Builds the two SQL parameters for a branch and item lookup. The item number from the query is
 * first replaced by ItemConvert's result when that result is non-empty. If it then starts with the
 * fresh-item prefix, it is replaced by the code FreshItemParse extracts. Finally it is wrapped in
 * % wildcards unless an exact match was asked for.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService
    {
        public override List<SqlParameter> GetParameter(string stockNo, Dictionary<string, dynamic> queryParams)
        {
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            // A missing key leaves an empty item number, which a non-exact search turns into "%%".
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";

            string ItemConvertText = ItemConvert(itemNo);
            if (!string.IsNullOrEmpty(ItemConvertText))
            {
                itemNo = ItemConvertText;
            }
            var freshItemPrefix = _poSetSrv.PosPluFreshNo(); //生鲜商品转换前缀
            string convertItemNo = freshItemPrefix;
            string midItemNo = "";
            bool isFresh = false;//是否生鲜
            bool isCashWeightItem = false;//是否用电子秤商品，不是的话前缀需要重置为99
            decimal freshParWeight = 0M;
            decimal freshParCash = 0M;

            // An empty prefix skips parsing, and only a parse that reports a fresh item changes
            // itemNo.
            if (!string.IsNullOrEmpty(convertItemNo) && itemNo.StartsWith(convertItemNo))
            {
                //转换过程匹配组合序量解析//生鲜FreshNo
                FreshItemParse(convertItemNo, itemNo.Trim(), out midItemNo, out isFresh,
                    out isCashWeightItem, out freshParWeight, out freshParCash);
                if (isFresh == true)
                { itemNo = midItemNo; }
            }
            if (!isItemExactMatch)
            {
                // For example, "ABC" becomes "%ABC%".
                itemNo = "%" + itemNo + "%";
            }
            List<SqlParameter> parameters = new List<SqlParameter>{
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo)
            };
            return parameters;
        }

    }
}
