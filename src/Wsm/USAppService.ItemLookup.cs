/*
 * Item lookup for the purchasing service: LoadSelectItems lists items by class, brand or supplier,
 * and GetItems resolves one scanned or typed item number to a fully priced SSItemDTO. Both apply
 * the same rule to turn the item number into the @itemno SQL pattern. Both run the raw SQL through
 * Repository.Database and keep only rows whose SeasonalGoods is "1". They share _cache: when
 * GetItems finds several matches it stores them under a key that LoadSelectItems reads once and
 * then removes. GetItemsEx then fills in prices, promotion name, discount and weighed-fresh
 * quantities for the single chosen item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;

using System.Data;

using System.Web;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 采购
    /// </summary>
    public partial class USAppService
    {
        /// <summary>
        /// 获取商品
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="id">类型ID</param>
        /// <param name="stockNo">店号</param>
        /// <param name="dicQueryParams">查询条件</param>
        /// <param name="currentOperId">操作员</param>
        /// <param name="currentBranchNo">操作店号</param>
        /// <param name="pageIndex">页索引，传空返回全部数据</param>
        /// <param name="pageSize">页大小，传空返回全部数据</param>
        /// <param name="total">总数</param>
        /// <returns>商品集</returns>
        public override List<SSItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo,
            int? pageIndex, int? pageSize, out int total)
        {
            // total stays 0 and an empty list is returned when nothing survives filtering;
            // pageIndex and pageSize are not applied, so the whole list is returned.
            List<SSItemDTO> allList = new List<SSItemDTO>();
            total = 0;
            string sql = string.Empty;

            // Each case builds SQL that takes @branchno and @itemno. Any other type leaves sql
            // empty.
            switch (type)
            {
                case "cls": sql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo); break;
                case "brand": sql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo); break;
                case "supply": sql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo); break;
            }

            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            // A 13-character item number with no Chinese characters is passed to SQL as is, so it
            // matches exactly.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {

            }
            else
            {
                // With isItemExactMatch false, a code of 10 or more non-Chinese characters becomes
                // a prefix pattern, for example "6901234567" becomes "6901234567%". Anything else
                // is wrapped on both sides, for example "milk" becomes "%milk%", and an empty code
                // becomes "%%".
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }


            List<SSItemDTO> items = null;
            // The key uses the pattern, not the raw code. GetItems stores several matches under
            // "SS_" + pattern + "__cls_ItemListCache", so only a "cls" request with an empty id
            // and the same pattern finds them here.
            if (_cache.Get("SS_" + itemNo + "_" + id + "_" + type + "_ItemListCache") != null)
            {
                items = _cache.Get("SS_" + itemNo + "_" + id + "_" + type + "_ItemListCache") as List<SSItemDTO>;
            }
            if (items == null)
            {
                var parametersitem = new List<SqlParameter>
                {
                    new SqlParameter("@branchno", stockNo),
                    new SqlParameter("@itemno", itemNo)
                };
                items = Repository.Database.SqlQuery<SSItemDTO>(sql, parametersitem.ToArray()).ToList();
            }
            else
            {
                // The cached list is used once: removing it makes the next identical request query
                // the database again.
                _cache.Remove("SS_" + itemNo + "_" + id + "_" + type + "_ItemListCache");
            }
            //过滤掉已经停用 SSItemDTO combine_sta
            items = items.FindAll(x => x.combine_sta != "8");
            // Items marked as stopped (combine_sta "8") and items whose SeasonalGoods is not "1"
            // are dropped before sorting, so total counts only rows that can be shown.
            items = items.FindAll(x => x.SeasonalGoods == "1");

            items = SortList(items, dicQueryParams);

            items = Convert2ItemDTO_New(items);


            if (items != null && items.Count > 0)
            {
                total = items.Count;
                allList.AddRange(items);
            }
            return allList;
        }

        /// <summary>
        /// 依据商品查询条件获得商品信息
        /// </summary>
        /// <param name="stockNo">店号</param>
        /// <param name="queryParams">查询条件</param>
        /// <param name="curOperId">操作员</param>
        /// <param name="curBranchNo">操作员所属店号</param>
        /// <param name="itemDTO">返回商品信息</param>
        /// <returns>0=不成功，1=成功，大于1=模糊查询结果数</returns>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams
            , string curOperId, string curBranchNo, out SSItemDTO itemDTO, ref string msg)
        {
            // itemDTO stays null whenever 0 or a match count greater than 1 is returned. Only a
            // return value of 1 comes with a built item.
            itemDTO = null;
            string definedItemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            string itemNo = definedItemNo;

            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            string requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            // popPageSizeSet defaults to 200 when absent.
            var popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;

            #region 生鲜商品处理
            string cfg_fresh_no = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string strFreshWeigthItemNo = "";
            bool bFreshItem = false, bFreshWgt = false;
            decimal decFreshAmt = 0, decFreshQty = 0;
            // A code that starts with the configured fresh prefix (default "22") is parsed as a
            // fresh-produce barcode. When FreshItemParse reports a fresh item, lookup continues
            // with the item number it extracted, and the weight flag, amount and quantity are kept
            // for GetItemsEx.
            if (!string.IsNullOrEmpty(cfg_fresh_no) && itemNo.StartsWith(cfg_fresh_no))
            {
                FreshItemParse(cfg_fresh_no, itemNo.Trim(), ref strFreshWeigthItemNo, ref bFreshItem,
                    ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                if (bFreshItem) //如果是生鲜商品
                {
                    itemNo = strFreshWeigthItemNo;
                }
            }
            #endregion


            // Same pattern rule as in LoadSelectItems, applied here after any fresh-barcode
            // rewrite.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {

            }
            else
            {
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo = itemNo + "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }


            var parametersitem = new List<SqlParameter>
            {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemNo)
            };

            string sqlItem = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

            if (itemNo != "")
            {
                // An exact item_no match sorts as '' and so comes before every other row. Only the
                // single-result path takes the first row, through First().
                sqlItem = sqlItem + " order by case when ii.item_no = @itemno then '' else ii.item_no END ";
            }

            var itemsList = Repository.Database.SqlQuery<SSItemDTO>(sqlItem, parametersitem.ToArray()).ToList();

            itemsList = itemsList.Where(t => t.SeasonalGoods.Equals("1")).ToList();

            //是否启用模糊搜索
            string strvague = base.sysSetSrv.GetSystemValByVarId("exact_or_vague", "0", true);
            // With exact_or_vague set to "1", an exact item_no match among the results replaces
            // the whole list. The "%" signs are stripped so the comparison uses the bare code.
            if (!string.IsNullOrEmpty(strvague) && strvague == "1")
            {
                var tempItemNo = itemNo.Replace("%", "");
                List<string> strArry = itemsList.Select(t => t.item_no).ToList();
                string strlook = string.Join("|", strArry.ToArray());

                #region 去模糊匹配
                var data = itemsList.Where(t => t.item_no.Equals(tempItemNo)).ToList();

                if (data.Count > 0)
                {
                    itemsList = data;
                }
                else
                {
                    if (isItemExactMatch)
                    {
                        // The caller's dictionary is changed, so after this fallback
                        // isItemExactMatch stays false for later use of queryParams. The retry
                        // wraps the unwrapped code in "%...%".
                        queryParams["isItemExactMatch"] = false;
                        sqlItem = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
                        var parametersitem2 = new List<SqlParameter>
                                                    {
                                                        new SqlParameter("@branchno", stockNo),
                                                        new SqlParameter("@itemno", "%"+itemNo+"%")
                                                     };
                        itemsList = Repository.Database.SqlQuery<SSItemDTO>(sqlItem, parametersitem2.ToArray()).ToList();
                        itemsList = itemsList.Where(t => t.SeasonalGoods.Equals("1")).ToList();
                    }
                }
                #endregion
            }

            // Several matches are cached for LoadSelectItems to display, and the count is returned
            // instead of an item.
            if (itemsList.Count > 1)
            {
                _cache.Add("SS_" + itemNo + "__cls_ItemListCache", itemsList);

                return itemsList.Count;
            }
            else if (itemsList.Count == 1)
            {
                // A single match whose item_no_type equals filterItemNoType is rejected. msg names
                // the type, and 0 is returned.
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    itemsList = itemsList.Where(p => p.item_no_type != filterItemNoType).ToList();
                    //如果过滤完后没有数据，代表结果为空，提示
                    if (itemsList.Count == 0)
                    {
                        string desc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + definedItemNo + "】属于【" + desc + "】,不允许" + desc + "发生业务！";
                        return 0;
                    }
                }
            }
            else if (itemsList.Count == 0)
            {
                // msg quotes definedItemNo, the code as entered, not the fresh-parsed or pattern
                // form.
                msg = "该商品【" + definedItemNo + "】不存在或者无效！";
                return 0;
            }

            var item = itemsList.First();

            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, item, discount
                , bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
            return 1;
        }

        /// <summary>
        /// Order matters here: prices and the promotion name are filled in before a non-empty
        /// discount overrides num1. Convert2ItemDTO_New returns the object used from then on, and
        /// the weighed quantity and FreshItem act on that converted object before RefreshItemDTO.
        /// An empty discount leaves num1 as priced, while a discount that is not a number makes
        /// Convert.ToDecimal throw.
        /// </summary>
        private SSItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams
             , string curOperId, string curBranchNo, SSItemDTO itemDTO, string discount
            , bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName_new(itemDTO);

            if (!string.IsNullOrEmpty(discount))
                itemDTO.num1 = Convert.ToDecimal(discount);
            itemDTO = Convert2ItemDTO_New(itemDTO);
            if (bFreshItem && bFreshWgt)
            {
                // Only weighed fresh items get real_qty from the barcode. Other fresh items keep
                // the quantity set during conversion.
                itemDTO.real_qty = decFreshQty;
            }

            //大市场处理生鲜商品
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            RefreshItemDTO(itemDTO);
            return itemDTO;
        }
    }
}
