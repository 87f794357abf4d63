/*
 * Builds a list of separate filter predicates over InnerItemInfo from a query-parameter
 * dictionary. Optional keys add conditions on stock, class code and brand. A branch number can add
 * a try-flag condition, which depends on that branch's row in the repository. A missing or empty
 * key adds nothing.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System;
using System.Collections.Concurrent;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService
    {
        /// <summary>
        /// 创建基础查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams">查询参数字典</param>
        /// <returns>基础查询条件表达式集合</returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, dynamic> dicQueryParams, bool isImportOper = false)
        {
            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();

            // Only a present, non-blank value that SIConverter.TryBool reads as true adds this
            // filter; the nonzero test also keeps items with negative stock.
            if (dicQueryParams.ContainsKey("filterNonStock") && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()) && SIConverter.TryBool(dicQueryParams["filterNonStock"]))
            {
                whereExprs.Add(t => t.stock_qty != 0);
            }

            // When isImportOper is true the dynamic value is assigned as is; otherwise it is
            // converted with ToObject<string>(). A missing key yields an empty string, which skips
            // the matching filter below.
            string cls = dicQueryParams.ContainsKey("cls") ? (isImportOper ? dicQueryParams["cls"] : dicQueryParams["cls"].ToObject<string>()) : "";
            string brand = dicQueryParams.ContainsKey("brand") ? (isImportOper ? dicQueryParams["brand"] : dicQueryParams["brand"].ToObject<string>()) : "";

            string branch = dicQueryParams.ContainsKey("branchNo") ? (isImportOper ? dicQueryParams["branchNo"] : dicQueryParams["branchNo"].ToObject<string>()) : "";

            if (!string.IsNullOrEmpty(cls))
            {
                var clses = cls.Split(',');
                if (clses.Any())
                {
                    // One code is a prefix match, so "01" also keeps "0105"; several
                    // comma-separated codes such as "01,02" go to BuildContainsExpression with the
                    // whole array.
                    if (clses.Count() == 1)
                    {
                        var str = clses[0];
                        whereExprs.Add(e => e.item_clsno.StartsWith(str));
                    }
                    else
                        whereExprs.Add(BuildContainsExpression<InnerItemInfo, string>(e => e.item_clsno, "item_clsno", clses));
                }
            }
            if (!string.IsNullOrEmpty(brand))
            {
                var brands = brand.Split(',');
                if (brands.Any())
                {
                    // Brands follow the same single-prefix versus multi-value rule as class codes.
                    if (brands.Count() == 1)
                    {
                        var str = brands[0];
                        whereExprs.Add(e => e.item_brand.StartsWith(str));
                    }
                    else
                        whereExprs.Add(BuildContainsExpression<InnerItemInfo, string>(e => e.item_brand, "item_brand", brands));
                }
            }

            if (!string.IsNullOrEmpty(branch))
            {
                // 带出当前门店是否开启客户端业务试衣标签
                var branchInfo = this.Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == branch.Trim());
                // The branch number is trimmed for the lookup; an unknown branch or any trade_type
                // other than "6" adds no condition.
                if (branchInfo != null && branchInfo.trade_type == "6")
                {
                    // 1：表示不取试穿品
                    whereExprs.Add(t => t.try_flag.Trim() == "1");
                }
            }

            // An empty list means no condition was requested.
            return whereExprs;
        }

    }
}
