/*
 * Supplies item checks, query filters and update columns for a price-adjustment document service
 * through one partial class. GetInValidQueryableItems groups items that break stock or sale-status
 * rules into a message keyed by item number. CreateBaseWhereExpr turns class, brand and branch
 * parameters into predicates over InnerItemInfo for callers to apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{ /// <summary>
  /// 商品调价  存储单据类
  /// </summary>
    public partial class PCAppService

    {
        #region 查询是否正常

        /// <summary>
        /// Each bad item lands in exactly one bucket. Because of the else-if order, an item whose
        /// item_stock is not "1" is listed only under the stock heading, even if its sale_flag is
        /// "2" or "3". Both paths return true, so problems reach the caller only through msg.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            var queryItems = items;
            // An item passes only when item_stock is "1" and sale_flag is neither "2" nor "3".
            var invalidItems = queryItems.Where(e => (e.item_stock != "1") || e.sale_flag == "2" || e.sale_flag == "3").ToList();
            if (invalidItems.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            var itemClsMsg = string.Empty;
            var branchFlagMsg = string.Empty;
            var saleFlagMsg = string.Empty;
            var unsaleFlagMsg = string.Empty;
            msg = string.Empty;
            foreach (var item in invalidItems)
            {
                if (item.item_stock != "1")
                //不管理库存并且非捆绑商品
                {
                    // The label is added only before the first number, so each bucket is one <br>
                    // label followed by "number," pairs.
                    if (string.IsNullOrWhiteSpace(branchFlagMsg)) branchFlagMsg = "<br>不管理库存并且非捆绑商品：";
                    branchFlagMsg += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "3") //已停购
                {
                    if (string.IsNullOrWhiteSpace(saleFlagMsg)) saleFlagMsg = "<br>已停购：";
                    saleFlagMsg += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "2")//已淘汰
                {
                    if (string.IsNullOrWhiteSpace(unsaleFlagMsg)) unsaleFlagMsg = "<br>已淘汰：";
                    unsaleFlagMsg += string.Format("{0},", item.item_no);
                }
            }
            if (!string.IsNullOrWhiteSpace(itemClsMsg))
            {
                itemClsMsg = itemClsMsg.Substring(0, itemClsMsg.Length - 1); msg += itemClsMsg + "。";
            }
            // Each non-empty bucket loses its trailing comma and gains "。". For example, item A
            // with stock "0" and item B with stock "1" and sale_flag "3" give the stock label with
            // "A。", then the discontinued label with "B。".
            if (!string.IsNullOrWhiteSpace(branchFlagMsg))
            {
                branchFlagMsg = branchFlagMsg.Substring(0, branchFlagMsg.Length - 1);
                msg += branchFlagMsg + "。";
            }
            if (!string.IsNullOrWhiteSpace(saleFlagMsg))
            {
                saleFlagMsg = saleFlagMsg.Substring(0, saleFlagMsg.Length - 1);
                msg += saleFlagMsg + "。";
            }
            if (!string.IsNullOrWhiteSpace(unsaleFlagMsg))
            {
                unsaleFlagMsg = unsaleFlagMsg.Substring(0, unsaleFlagMsg.Length - 1);
                msg += unsaleFlagMsg + "。";
            }

            return true;
        }

        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams, 
            bool isImportOper=false)
        {
            var whereList = new List<Expression<Func<InnerItemInfo, bool>>>();
            // With isImportOper the dictionary values are used as they are; otherwise each is read
            // through dynamic ToObject<string>(). A missing key gives an empty string, which adds
            // no predicate.
            string itemClsNo = dicQueryParams.ContainsKey("cls") ? (isImportOper ? dicQueryParams["cls"] : ((dynamic)dicQueryParams["cls"]).ToObject<string>()) : "",
            brandNo = dicQueryParams.ContainsKey("brand") ? (isImportOper ? dicQueryParams["brand"] : ((dynamic)dicQueryParams["brand"]).ToObject<string>()) : "";
            string leaveOrgId = dicQueryParams.ContainsKey("branchNo") ? (isImportOper ? dicQueryParams["branchNo"] : ((dynamic)dicQueryParams["branchNo"]).ToObject<string>()) : "";

            if (!string.IsNullOrEmpty(itemClsNo))
            {
                // One entry becomes a prefix match, so "01" also matches "0101". Several entries
                // go to BuildContainsExpression. Split always returns at least one element, so the
                // Any check always passes.
                var itemClssArray = itemClsNo.Split(',');
                if (itemClssArray.Any())
                {
                    if (itemClssArray.Count() == 1)
                    {
                        string str = itemClssArray[0];
                        whereList.Add((e) => e.item_clsno.StartsWith(str));
                    }
                    else
                    {
                        whereList.Add(PCAppService.BuildContainsExpression<InnerItemInfo, string>((e) => e.item_clsno, "item_clsno", itemClssArray));
                    }
                }
            }

            if (!string.IsNullOrEmpty(brandNo))
            {
                var brandNoArray = brandNo.Split(',');
                if (brandNoArray.Any())
                {
                    if (brandNoArray.Count() == 1)
                    {
                        string str = brandNoArray[0];
                        whereList.Add((e) => e.item_brand.StartsWith(str));
                    }
                    else
                    {
                        whereList.Add(PCAppService.BuildContainsExpression<InnerItemInfo, string>((e) => e.item_brand, "item_brand", brandNoArray));
                    }
                }
            }

            if (!string.IsNullOrEmpty(leaveOrgId))
            {
                // The branch is looked up by trimmed number. Only a found branch whose trade_type
                // is "6" adds the try_flag "1" filter, and an unknown branch adds nothing.
                t_bd_branch_info branchInfo = this.Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == leaveOrgId.Trim());
                if (branchInfo != null && branchInfo.trade_type == "6")
                {
                    whereList.Add(t => t.try_flag.Trim() == "1");
                }
            }

            return whereList;
        }

        #endregion

        #region 抽象方法重载
        protected override List<Expression<Func<t_pc_price_flow_master, object>>> GetMasterUpdateProperties()
        {
            // Updating the master record writes only these four columns.
            var ret = new List<Expression<Func<t_pc_price_flow_master, object>>>() {
                d=>d.branch_no,
                e => e.branch_list, e => e.memo, e => e.oper_date
            };
            return ret;
        }
        #endregion

    }
}
