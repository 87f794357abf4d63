/*
 * Narrows a lazily built query of order items down to the items that may be ordered, chaining
 * Where filters that run only when the caller enumerates the result. The system value
 * "TradeVersions" picks one of two rule sets. Both drop items whose sale_flag is "2", and drop
 * items marked "3" in the item table unless the branch-delivery setting allows them. They differ
 * in how they treat the child items of combinations whose parent has combine_sta "4".
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Dynamic;
using System.Web;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using System.Data.Entity.Core.Objects;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.SqlClient;
using Quartz;
using Quartz.Impl;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.IO.Compression;
using System.Net.Http;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService
    {
        #region 检查可订数量
        /// <summary>
        /// 采购滚动履行,/ 快速订货回调
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            var queryable = items;
            if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")     // SAAS
            {
                // Loaded into memory with ToList, so later Contains calls against this list become
                // a fixed value list in the generated SQL.
                var itemList = (from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4"
                                select c.item_no).ToList();

                #region SAAS费用版缺货处理缺货：不统管商品可免费订购
                // An item passes when its stock flag is "1", or, when it is not "1", when its
                // supplier flag is "C", its combine_sta is "1" or "P", or it is a child of a "4"
                // combination.
                queryable = (from e in queryable
                             where ((e.item_stock == "1" || (e.item_stock != "1" && e.item_sup_flag == "C") || (e.combine_sta == "1" && e.item_stock != "1") || (e.combine_sta == "P" && e.item_stock != "1")) || (e.item_stock != "1" && itemList.Contains(e.item_no)))
                             select e);
                #endregion

                #region  停供处理
                queryable = (from e in queryable
                             where e.sale_flag != "2"
                             select e);
                if (_dySetSrv.AllowBranchDeliveryHeaderSBuying() == false)
                {
                    // The sale_flag "3" check reads the item table, not the incoming rows, so it
                    // applies whatever the caller's rows carry.
                    var stopBuyingList = Repository.t_bd_item_info.Where(i => i.sale_flag == "3").Select(i => i.item_no).ToList();
                    // This filter is added only when the list is non-empty, so an empty list adds
                    // no condition to the query.
                    if (stopBuyingList.Count > 0)
                    {
                        queryable = (from e in queryable
                                     where !stopBuyingList.Contains(e.item_no)
                                     select e);
                    }
                }
                #endregion

            }
            else  // 自营
            {
                #region 不允许订购已设置为缺货的商品
                // Unlike the "A" branch, this branch has no exception for supplier flag "C" or for
                // combination children.
                queryable = (from e in queryable
                             where ((e.item_stock == "1" || (e.combine_sta == "1" && e.item_stock != "1") || (e.combine_sta == "P" && e.item_stock != "1")))
                             select e);
                #endregion

                #region  停供处理
                queryable = (from e in queryable
                             where e.sale_flag != "2"
                             select e);
                if (_dySetSrv.AllowBranchDeliveryHeaderSBuying() == false)
                {
                    var stopBuyingList = Repository.t_bd_item_info.Where(i => i.sale_flag == "3").Select(i => i.item_no).ToList();
                    if (stopBuyingList.Count > 0)
                    {
                        queryable = (from e in queryable
                                     where !stopBuyingList.Contains(e.item_no)
                                     select e);
                    }
                }
                #endregion


                #region 不允许订购组合商品的子商品
                var itemList = (from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4"
                                select c.item_no).ToList();

                // Child items of "4" combinations are always removed here, even when their stock
                // flag is "1".
                queryable = (from e in queryable
                             where !itemList.Contains(e.item_no)
                             select e);
                #endregion
            }
            // The result is still an unexecuted query, and the caller may add more filters before
            // it runs.
            return queryable;
        }
        #endregion
    }
}
