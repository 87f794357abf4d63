/*
 * Builds a filtered, not yet executed product query from string options held in a dictionary. Each
 * option is read as a string, and a missing key yields an empty string that turns its filter off.
 * Filters start from the query returned for the operator and item number. Each later filter is
 * applied on top of the earlier ones, so a row must pass all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.Xml.Serialization;
using System.Data.Entity;
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        #region 商品查询

        /// <summary>
        /// 根据基础查询获取Item
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="curOperId"></param>
        /// <returns></returns>
        protected virtual IQueryable<t_bd_item_info> GetItemsByBaseWhere(Dictionary<string, Object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // The inner ternary picks the stored value or an empty string, and Convert.ToString
            // turns a null stored value into an empty string, so none of these locals is null.
            var itemNo = System.Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? System.Convert.ToString(dicQueryParams["itemNo"]) : "");
            var try_flag = System.Convert.ToString(dicQueryParams.ContainsKey("try_flag") ? System.Convert.ToString(dicQueryParams["try_flag"]) : "");
            var itemNoType = System.Convert.ToString(dicQueryParams.ContainsKey("itemNoType") ? System.Convert.ToString(dicQueryParams["itemNoType"]) : "");
            var measureFlag = System.Convert.ToString(dicQueryParams.ContainsKey("measureFlag") ? System.Convert.ToString(dicQueryParams["measureFlag"]) : "");
            var itemcls = System.Convert.ToString(dicQueryParams.ContainsKey("Subclass") ? System.Convert.ToString(dicQueryParams["Subclass"]) : "");
            var searchVal = System.Convert.ToString(dicQueryParams.ContainsKey("searchVal") ? System.Convert.ToString(dicQueryParams["searchVal"]) : "");
            var ItemCls = System.Convert.ToString(dicQueryParams.ContainsKey("ItemCls") ? System.Convert.ToString(dicQueryParams["ItemCls"]) : "");
            var bathBrand = System.Convert.ToString(dicQueryParams.ContainsKey("bathBrand") ? System.Convert.ToString(dicQueryParams["bathBrand"]) : "");
            var bathClss = System.Convert.ToString(dicQueryParams.ContainsKey("bathClss") ? System.Convert.ToString(dicQueryParams["bathClss"]) : "");
            var sale_flag = System.Convert.ToString(dicQueryParams.ContainsKey("sale_flag") ? System.Convert.ToString(dicQueryParams["sale_flag"]) : "");
            var item_stock = System.Convert.ToString(dicQueryParams.ContainsKey("item_stock") ? System.Convert.ToString(dicQueryParams["item_stock"]) : "");
            var combine_sta = System.Convert.ToString(dicQueryParams.ContainsKey("combine_sta") ? System.Convert.ToString(dicQueryParams["combine_sta"]) : "");
            // Every later step narrows this base query, so anything it leaves out cannot be
            // brought back by the other options.
            var queryable = GetLikeQueryableItemsWithItemNameQuery(curOperId, itemNo);
            
            //商品列表默认不显示套装子商品
            queryable = queryable.Where(i => i.sale_flag != "2");
            // Any try_flag value other than "1", including an empty one, adds no filter here.
            if (try_flag == "1")
            {
                queryable = queryable.Where(t => t.try_flag == "1" && t.combine_sta != "1");//试用商品且非再售赠品
            }

            if (!string.IsNullOrEmpty(itemNoType))
            {//商品类型: 促销REL,组合CMB
                // This is a substring test on the parameter string, so itemNoType "REL,CMB" admits
                // items whose combine_sta is "REL" or "CMB".
                queryable = queryable.Where(t => itemNoType.Contains(t.combine_sta));
            }
            if (!string.IsNullOrEmpty(measureFlag))
            {
                // Blank entries are dropped, so "1,,2" becomes {"1","2"} and the check below
                // becomes a membership test on measure_flag.
                string[] arr = measureFlag.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // A value made only of commas leaves no entries, and then no measure filter is
                // applied.
                if (arr.Length > 0)
                {
                    queryable = queryable.Where(t => arr.Contains(t.measure_flag));
                }
            }
            // The class filter applies only when ItemCls is set and not "all"; an empty Subclass
            // then adds no class filter at all.
            if (!string.IsNullOrEmpty(ItemCls) && ItemCls != "all")
            {
                if (!string.IsNullOrEmpty(itemcls) && itemcls != "all")
                {
                    // Subclass is compared with the first four characters of the class code, e.g.
                    // "0103" matches "010305".
                    queryable = queryable.Where(t => t.item_clsno.Substring(0, 4).Equals(itemcls));
                }
                else if (itemcls == "all")
                {
                    // With Subclass "all", ItemCls "01" keeps items whose class code begins with
                    // "01".
                    queryable = queryable.Where(t => t.item_clsno.Substring(0, 2) == ItemCls);
                }
            }

            if (!string.IsNullOrEmpty(searchVal))
            {
                // A match in either the name or the item number is enough.
                queryable = queryable.Where(t => t.item_name.Contains(searchVal) || t.item_no.Contains(searchVal));
            }

            if (!string.IsNullOrEmpty(bathBrand))
            {
                // Empty entries are not removed here.
                string[] clss = bathBrand.Split(',');
                var predicates = new List<Expression<Func<t_bd_item_info, bool>>>();
                foreach (var item in clss)
                {
                    // Each iteration of the foreach has its own item variable, so every predicate
                    // keeps its own brand text.
                    predicates.Add(t => t.item_brand.Contains(item));
                }
                // The brand predicates are passed to WhereOR together.
                queryable = queryable.WhereOR(predicates.ToArray());
            }

            if (!string.IsNullOrEmpty(bathClss))
            {
                string[] its = bathClss.Split(',');               
                var predicates = new List<Expression<Func<t_bd_item_info, bool>>>();
                foreach (var item in its)
                {
                    // Each entry is used as a class-code prefix, e.g. "01,02" gives one prefix
                    // test for "01" and one for "02".
                    predicates.Add(t => t.item_clsno.StartsWith(item));
                }
                queryable = queryable.WhereOR(predicates.ToArray());
            }

            #region 增加商品状态、类型搜索

            // Rows with sale_flag "2" were already removed above, so asking for "2" returns
            // nothing.
            if (!string.IsNullOrEmpty(sale_flag))//商品状态
            {
                // This keeps only items whose sale_flag equals the given value.
                queryable = queryable.Where(t => t.sale_flag == sale_flag);
            }
            if (!string.IsNullOrEmpty(item_stock))//商品类型
            {
                // This is an exact match on item_stock.
                queryable = queryable.Where(t => t.item_stock == item_stock);
            }
            if (!string.IsNullOrEmpty(combine_sta))//搭配组合商品状态： 1：赠品
            {
                // This is an exclusion, not a match: combine_sta "1" hides the rows whose
                // combine_sta is "1".
                queryable = queryable.Where(t => t.combine_sta != combine_sta);
            }
            #endregion

            // The query has not run yet, so callers can add more filters or paging before it is
            // executed.
            return queryable;
        }
        #endregion 商品查询

    }
}
