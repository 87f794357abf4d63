/*
 * Turns a dictionary of query parameters into a list of predicate expressions over InnerItemInfo,
 * one per filter that applies. Optional stock, class and brand filters come from the parameters,
 * and a branch filter depends on a database lookup of the branch. Parameters that are missing or
 * empty add nothing, so the list can come back empty.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;

using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService

    {
        //创建复杂查询条件
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, dynamic> dicQueryParams, bool isImportOper = false)
        {
            List<Expression<Func<InnerItemInfo, bool>>> ls = new List<Expression<Func<InnerItemInfo, bool>>>();

            string clsValue = null;
            string brandValue = null;
            string sBranch = "";

            // The key must exist, hold a non-blank value and convert to true through
            // SIConverter.TryBool; only then are items with zero stock excluded.
            if (dicQueryParams.ContainsKey("filterNonStock") && !String.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()) && SIConverter.TryBool(dicQueryParams["filterNonStock"]))
            {
                ls.Add(u => u.stock_qty != 0);
            }
            // For import operations the raw value is used as is; otherwise it goes through
            // ToObject<string>(). A missing key yields an empty string, which skips the filter
            // below.
            clsValue = dicQueryParams.ContainsKey("cls") ? (isImportOper ? dicQueryParams["cls"] : dicQueryParams["cls"].ToObject<string>()) : "";
            brandValue = dicQueryParams.ContainsKey("brand") ? (isImportOper ? dicQueryParams["brand"] : dicQueryParams["brand"].ToObject<string>()) : "";
            sBranch = dicQueryParams.ContainsKey("branchNo") ? (isImportOper ? dicQueryParams["branchNo"] : dicQueryParams["branchNo"].ToObject<string>()) : "";

            if (!string.IsNullOrEmpty(clsValue))
            {
                string[] barray = clsValue.Split(',');
                if (barray.Any())
                {
                    if (barray.Count() == 1)
                    {
                        // A single code is matched as a prefix, so "01" also matches "0105";
                        // several codes such as "01,02" go to BuildContainsExpression instead.
                        ls.Add(e => e.item_clsno.StartsWith(barray[0]));
                    }
                    else
                    {
                        ls.Add(BuildContainsExpression<InnerItemInfo, string>(e => e.item_clsno, "item_clsno", barray));
                    }
                }
            }
            if (!string.IsNullOrEmpty(brandValue))
            {
                string[] aarray = brandValue.Split(',');
                if (aarray.Any())
                {
                    if (aarray.Count() == 1)
                    {
                        ls.Add(e => e.item_brand.StartsWith(aarray[0]));
                    }
                    else
                    {
                        ls.Add(BuildContainsExpression<InnerItemInfo, string>(e => e.item_brand, "item_brand", aarray));
                    }
                }
            }
            if (!string.IsNullOrEmpty(sBranch))
            {
                // The branch number is trimmed before lookup; if no branch matches, no filter is
                // added.
                t_bd_branch_info branch = Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == sBranch.Trim());
                if (branch != null)
                {
                    if (branch.trade_type == "6")
                    {
                        ls.Add(t => t.try_flag.Trim() == "1");
                    }
                }
            }
            return ls;
        }

    }
}
