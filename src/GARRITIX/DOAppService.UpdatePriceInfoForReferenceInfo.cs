/*
 * Fills in the prices of one item on a reference DTO for the outbound order service, using the
 * source and destination branches from the query parameters. Three lookups run for that one item:
 * a scheme price across the branches, a base price of type "2" at the login branch, and a base
 * price of type "0" at the destination branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{ 
    /// <summary>
    /// 出库单
    /// </summary>
    public partial class DOAppService

    {
        /// <summary>
        /// 更新补全货品业务价格
        /// </summary>
        /// <param name="obj">货品数据源</param>
        /// <param name="loginBranchNo">登录人仓库</param>
        /// <param name="queryParams">条件参数</param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo,
             Dictionary<string, object> queryParams)
        {
            // A missing key yields an empty string, which is still passed to the lookups as a
            // branch number.
            var fBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            var list = GetSchemePrice(new List<string> { obj.item_no }, dBranchNo, fBranchNo, loginBranchNo);
            var list2 = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            var list3 = getItemPriceBase(new List<string> { obj.item_no }, dBranchNo, "0");

            // Only the first row is used; when a lookup returns nothing, the existing scheme_price
            // or sale_price stays unchanged.
            if (list.Any())
            {
                obj.scheme_price = list.First().price;
            }
            if (list2.Any())
            {
                obj.sale_price = list2.First().price;
            }
            // Unlike the two above, this assignment has no emptiness check and always takes the
            // first destination-branch row.
            obj.price = list3.First().price;
        }
    }
}
