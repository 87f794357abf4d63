/*
 * Builds a composable item query from a dictionary of request parameters, starting from the base
 * query scoped by operator, item number and branch, then adding optional Where filters on top of
 * it. A filter is added only when its parameter is present and non-empty. Nothing runs against the
 * data source until the caller enumerates the returned IQueryable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Data;
using System.Net.Sockets;
using System.Data.Odbc;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// 获取基本查询条件
        /// </summary>
        /// <returns></returns>
        protected virtual IQueryable<t_bd_item_info> GetItemInfoByBaseWhere(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // The "itemNo" entry feeds the base query and is separate from the "itemNoType" entry
            // used in the filter below. A missing key becomes an empty string.
            string itemNoType = System.Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            string try_flag = System.Convert.ToString(dicQueryParams.ContainsKey("try_flag") ? dicQueryParams["try_flag"] : "");
            var where = new
            {
                // 商品类型(1原材料/3中间产品/4制成品/5产成品/9虚拟商品)
                itemNoType = System.Convert.ToString(dicQueryParams.ContainsKey("itemNoType") ? dicQueryParams["itemNoType"] : ""),
                // 计量单位类型：数量-取0，数量+支配-取1，金额-取2
                measureFlag = System.Convert.ToString(dicQueryParams.ContainsKey("measureFlag") ? dicQueryParams["measureFlag"] : ""),
                // 商品大类
                itemcls = System.Convert.ToString(dicQueryParams.ContainsKey("Subclass") ? dicQueryParams["Subclass"] : ""),
                searchVal = System.Convert.ToString(dicQueryParams.ContainsKey("searchVal") ? dicQueryParams["searchVal"] : ""),
                ItemCls = System.Convert.ToString(dicQueryParams.ContainsKey("ItemCls") ? dicQueryParams["ItemCls"] : "")
            };
            IQueryable<t_bd_item_info> q_itemInfoWhere = GetLikeQueryableItemInfoWithItemNameQuery(curOperId, itemNoType, curBranchNo);
            q_itemInfoWhere = q_itemInfoWhere.Where<t_bd_item_info>(t => t.sale_flag != "2"); //过滤掉不销售商品
            //商品管理->赠品默认值
            if (try_flag == "1")
            {
                // When try_flag is "1", only items whose try_flag is "1" and whose combine_sta is
                // not "1" remain.
                q_itemInfoWhere = q_itemInfoWhere.Where(t => t.try_flag == "1" && t.combine_sta != "1");
            }
            // This is a substring test, so an input such as "1,3" keeps items whose combine_sta is
            // "1" or "3".
            if (!String.IsNullOrEmpty(where.itemNoType))
                q_itemInfoWhere = q_itemInfoWhere.Where<t_bd_item_info>(t => where.itemNoType.Contains(t.combine_sta));    //表单上传的数据有范围，所以用contains（）代替==
            if (!String.IsNullOrEmpty(where.measureFlag))
            {
                // Empty segments are dropped, so "0,,2" gives ["0","2"]. A lone "," gives no
                // entries and adds no filter.
                var _arr = where.measureFlag.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (_arr.Length > 0)
                {
                    q_itemInfoWhere = q_itemInfoWhere.Where<t_bd_item_info>(t => _arr.Contains(t.measure_flag));
                }
            }
            // Subclass is matched against the first four characters of item_clsno. The value "all"
            // instead matches the first two characters against ItemCls. An empty Subclass applies
            // neither filter.
            if (!String.IsNullOrEmpty(where.itemcls) && where.itemcls != "all")
                q_itemInfoWhere = q_itemInfoWhere.Where<t_bd_item_info>(t => t.item_clsno.Substring(0, 4).Equals(where.itemcls));
            else if (where.itemcls == "all")
                q_itemInfoWhere = q_itemInfoWhere.Where<t_bd_item_info>(t => t.item_clsno.Substring(0, 2) == where.ItemCls);

            if (!String.IsNullOrEmpty(where.searchVal))
            {

                // Keeps items whose name or item number contains the search text anywhere.
                q_itemInfoWhere = q_itemInfoWhere.Where<t_bd_item_info>(t => (t.item_name.Contains(where.searchVal) || t.item_no.Contains(where.searchVal)));
            }
            return q_itemInfoWhere;
        }
    }
}
