/*
 * Builds deferred item searches as IQueryable<InnerItemInfo> and looks up price data. Each of the
 * class, brand and supplier entry points starts from GetItemsByBaseWhere. That method takes the
 * item set from GetAllQueryableItems, narrows it by a free-text itemNo, passes it through the
 * overridable GetValidQueryableItems hook, and then ANDs on the expressions from
 * CreateSelectItemWhereExpr. The entry point adds its own filter last, and nothing runs until the
 * caller enumerates the query. The price section reads a sheet's price list from the price-flow
 * master table and hands per-item prices to Validator.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Data;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Bas.Contract;

//使用统一Log4.Net日志解决方案
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
#endregion

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService
    {
        #region "商品查询通用"

        /// <summary>
        /// 通过类别编码查询商品信息
        /// </summary>
        /// <param name="id">类别编码</param>
        /// <param name="stockNo">门店</param>
        /// <param name="dicQueryParams">查询条件</param>
        /// <param name="curOperId">当前登陆用户</param>
        /// <param name="curBranchNo">当前机构号</param>
        /// <returns>IQueryable</returns>
        protected IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var query = this.GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            // A blank or whitespace-only id leaves the base query unfiltered, so every item that
            // passed the base conditions is returned.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // This is a prefix match on the class code: with id "01", both "01" and "0102"
                // match, while "0201" does not.
                query = query.Where(i => i.item_clsno.Substring(0, id.Length) == id);
            }

            return query;
        }

        /// <summary>
        /// 通过牌品编码查询商品信息
        /// </summary>
        /// <param name="id">牌品编码</param>
        /// <param name="stockNo">门店</param>
        /// <param name="dicQueryParams">查询条件</param>
        /// <param name="curOperId">当前登陆用户</param>
        /// <param name="curBranchNo">当前机构号</param>
        /// <returns>IQueryable</returns>
        protected IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var query = this.GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The system setting falls back to "0" when it is not set, so prefix matching is
                // the default.
                string brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(brand_one_level_6bit))
                {
                    // With the setting at "1", the brand must equal id exactly.
                    query = query.Where(i => i.item_brand == id);
                }
                else
                {
                    // Otherwise id is a brand-code prefix, matched the same way as the class
                    // prefix in GetItemsByClsNo.
                    query = query.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }
            }

            return query;
        }

        /// <summary>
        /// 通过供应商编码查询商品信息
        /// </summary>
        /// <param name="id">供应商编码</param>
        /// <param name="stockNo">门店</param>
        /// <param name="dicQueryParams">查询条件</param>
        /// <param name="curOperId">当前登陆用户</param>
        /// <param name="curBranchNo">当前机构号</param>
        /// <returns>IQueryable</returns>
        protected IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var query = this.GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The supplier filter is always an exact match on main_supcust, never a prefix.
                query = query.Where(i => i.main_supcust == id);
            }

            return query;
        }

        /// <summary>
        /// 基本查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            //获取文本框输入的商品编号(支持货号，子货号查询）
            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            // A missing "itemNo" key becomes an empty string, which this call treats as no text
            // filter.
            IQueryable<InnerItemInfo> query = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo);

            //获取有效的商品信息
            query = GetValidQueryableItems(query);

            //获取筛选条件
            List<Expression<Func<InnerItemInfo, bool>>> listWheres = CreateSelectItemWhereExpr(dicQueryParams);
            // Each expression is applied with its own Where, so the conditions combine with AND.
            if (listWheres != null && listWheres.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> w in listWheres)
                {
                    query = query.Where(w);
                }
            }

            return query;
        }

        protected IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            // The stock number and operator are passed through to GetAllQueryableItems, which
            // supplies the starting item set.
            var query = GetAllQueryableItems(stockNo, curOperId);

            if (!string.IsNullOrEmpty(itemNo))
            {
                // An item is kept when any one of these six fields contains the text. Under Entity
                // Framework, Contains becomes a LIKE '%text%' test, so partial codes and name
                // fragments match.
                query = query.Where(i => i.item_no.Contains(itemNo) ||
                    i.item_subno.Contains(itemNo) || i.item_supcust.Contains(itemNo) || i.item_rem.Contains(itemNo) || i.item_barcode.Contains(itemNo)
                    || i.item_name.Contains(itemNo));
            }
            return query;

        }

        /// <summary>
        /// 获取有效的商品
        /// </summary>
        /// <param name="items">过滤的对象</param>
        /// <returns>有效的商品</returns>
        protected virtual IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // The base version returns the query unchanged; because the method is virtual, a
            // derived class can add its own validity conditions here.
            return items;
        }

        /// <summary>
        /// 生成选择商品的where语句
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> whereList = new List<Expression<Func<InnerItemInfo, bool>>>();
            // This is the only condition the list holds: items whose sale_flag is "2" are excluded
            // from every search built on GetItemsByBaseWhere.
            whereList.Add(t => t.sale_flag != "2");

            return whereList;
        }

        #endregion

        #region 价格信息查询

        #region 商品表体列表价格信息查询，GetPriceList查询

        /// <summary>
        /// 获取主表的调价清单
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public string GetMasterPriceList(string sheetNo)
        {
            // The first master row with this sheet number supplies the value.
            t_pc_price_flow_master master = Repository.t_pc_price_flow_master.FirstOrDefault(e => e.sheet_no == sheetNo);
            if (master != null)
            {
                return master.price_list;
            }
            // An unknown sheet number yields an empty string rather than null.
            return "";
        }
        #endregion

        #region 商品表体列表价格信息查询，GetPriceList查询
        #endregion

        /// <summary>
        /// 获取商品的价格
        /// </summary>
        /// <param name="itemNos">商品货号集合</param>
        /// <param name="branchNo">机构号</param>
        /// <returns>商品售价信息列表</returns>
        public List<PXPriceDTO> GetPriceList(List<string> itemNos, string branchNo)
        {
            // The price lookup is delegated entirely to Validator for the given item numbers and
            // branch.
            return Validator.GetPXPriceList(itemNos, branchNo);
        }
        #endregion
    }

}
