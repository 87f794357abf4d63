/*
 * Looks up sale items for a stock branch. LoadSelectItems builds a class, brand or supplier query,
 * turns the typed item number into a LIKE pattern, filters and sorts the rows, and returns them
 * for a picker. GetItems resolves one typed or scanned code, including fresh-produce codes that
 * begin with the configured prefix, to a single item. When several items match, GetItems stores
 * them in _cache under the key LoadSelectItems reads for class lookups with an empty id.
 * LoadSelectItems then serves that list once and removes it. GetItemsEx fills price, promotion,
 * discount and fresh-item quantities on the chosen item.
 */
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService
    {
        /// <summary>
        /// The type value picks the SQL builder: "cls" for class, "brand" for brand, "supply" for
        /// supplier. The total out value is set to the number of rows left after filtering.
        /// </summary>
        public override List<SSItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<SSItemDTO> lstReturnItem = new List<SSItemDTO>();
            total = 0;
            string preSql = string.Empty;
            switch (type)
            {
                case "cls":
                    preSql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    preSql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    preSql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }
            // A missing itemNo becomes "", and the fuzzy branch below then turns it into "%%".
            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;
            //不含中文且为13位默认精准匹配
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {
                //不进行处理
            }
            else
            {
                //默认是模糊匹配
                if (!isItemExactMatch)
                {
                    //模糊匹配规则规定:
                    //当不含中文并且长度在10位以上时，只进行右边模糊匹配
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        // Only a right-side wildcard is added here. For example, "1234567890" (10
                        // characters, no Chinese) becomes "1234567890%".
                        itemNo += "%";
                    }
                    else
                    {
                        // Short or Chinese input gets wildcards on both sides. For example, "abc"
                        // becomes "%abc%". Exact 13-character codes skip both branches, as do
                        // codes sent with the exact-match flag.
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }
            //为了处理临时生成的号码优先点击的问题，加入一个缓存
            List<SSItemDTO> lstItems = null;
            // The key is built from the already-patterned itemNo, so it matches the key GetItems
            // writes only when both compute the same pattern and id is "" and type is "cls".
            if (_cache.Get("SS_" + itemNo + "_" + id + "_" + type + "_ItemListCache") != null)
            {
                lstItems = _cache.Get("SS_" + itemNo + "_" + id + "_" + type + "_ItemListCache") as List<SSItemDTO>;
            }
            if (lstItems == null)
            {
                List<SqlParameter> sqlParams = new List<SqlParameter>
                {
                    new SqlParameter("@branchno", stockNo),new SqlParameter("@itemno", itemNo)
                    };
                lstItems = Repository.Database.SqlQuery<SSItemDTO>(preSql, sqlParams.ToArray()).ToList();
            }
            else
            {
                // The cached list is used once and removed, so the next identical lookup goes back
                // to the database.
                _cache.Remove("SS_" + itemNo + "_" + id + "_" + type + "_ItemListCache");
            }
            //预售，联营，联采商品需要过滤
            lstItems = lstItems.FindAll(x => x.combine_sta != "8");
            lstItems = lstItems.FindAll(x => x.SeasonalGoods == "0");
            lstItems = SortList(lstItems, dicQueryParams);
            lstItems = Convert2ItemDTO_New(lstItems);

            if (lstItems != null && lstItems.Count > 0)
            {
                total = lstItems.Count;

                lstReturnItem.AddRange(lstItems);
            }
            return lstReturnItem;
        }

        /// <summary>
        /// Returns the match count when more than one item matches, leaving itemDTO null. Returns 1
        /// with itemDTO filled when exactly one matches. Returns 0 with msg set when none match or
        /// the one match is rejected by filterItemNoType.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out SSItemDTO itemDTO, ref string msg)
        {
            itemDTO = null;

            var itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // Keeps the raw input so error messages show what the user typed, not the fresh-code
            // item number or the LIKE pattern.
            string tmp_itemno = itemNo;
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            string priceSetting = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";

            //折扣
            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";

            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;

            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;

            // The fresh-produce prefix comes from system setting pos_plu_freshno, with "22" as the
            // default.
            string freshno = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string strFreshno = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0.0M;
            decimal decFreshQty = 0.0M;

            if (!string.IsNullOrEmpty(freshno))
            {
                if (itemNo.StartsWith(freshno))
                {
                    // FreshItemParse fills the ref values. When bFreshItem comes back true, the
                    // lookup uses the extracted item number instead of the whole scanned code.
                    FreshItemParse(freshno, itemNo.Trim(),
                                   ref strFreshno,
                                   ref bFreshItem,
                                   ref bFreshWgt,
                                   ref decFreshAmt,
                                   ref decFreshQty);

                    if (bFreshItem)
                    {
                        itemNo = strFreshno;
                    }
                }
            }
            //如果不含中文且位数为13位则明确的精准匹配 不在向中间加%
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && itemNo.Trim().Length == 13)
            {
                //不进行处理
            }
            else
            {
                //默认是模糊匹配
                if (!isItemExactMatch)
                {
                    //模糊匹配规则规定:
                    //当不含中文并且长度在10位以上时，只进行右边模糊匹配
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        itemNo += "%";
                    }
                    else
                    {
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }

            List<SqlParameter> sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@branchno", stockNo),new SqlParameter("@itemno", itemNo)
                };
            string preSql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            if (itemNo != "")
            {
                // Sorts a row whose item_no equals @itemno2 first, because the CASE gives it ''
                // and every other row its own item_no. Equality can hold only when no wildcard was
                // added to itemNo.
                preSql += " order by case when ii.item_no =@itemno2 then '' else ii.item_no END ";
                sqlParams.Add(new SqlParameter("@itemno2", itemNo));
            }
            var lstItems = Repository.Database.SqlQuery<SSItemDTO>(preSql, sqlParams.ToArray()).ToList();
            #region 条码没有查询到结果，同时条码是前缀的情况下，区分配置是模糊查询还是精确查询
            //条码前缀匹配逻辑，条码可能会由于是模糊匹配的原因带出n多个模糊条码，但是实际上匹配到了精准的，所以就需要做一个约束，条件再确认精确
            lstItems = lstItems.Where(t=>t.SeasonalGoods.Equals("0")).ToList();
            // Setting exact_or_vague "1" turns on an extra step that narrows a fuzzy result to
            // exact prefix matches.
            var wholesaleOrderEditVagueness = sysSetSrv.GetSystemValByVarId("exact_or_vague", "0", true);
            if(!string.IsNullOrEmpty(wholesaleOrderEditVagueness) && wholesaleOrderEditVagueness == "1")
            {
                string tempItemNo = itemNo.Replace("%", "");
                var filterList = lstItems.Select(t => t.item_no).ToList();
                var joinStr = string.Join("|", filterList.ToArray());
                // Keeps items whose item_no starts with the typed code and has the code followed
                // by "|" or the end. For example, "12345" keeps "12345" but not "123456".
                List<SSItemDTO> firstOrDefault = lstItems.Where(t => t.item_no.StartsWith(tempItemNo) && Regex.IsMatch(t.item_no, tempItemNo + @"(\||$)")).ToList();
                if (firstOrDefault.Count > 0)
                {
                    lstItems = firstOrDefault;
                }
                else
                {
                    if (isItemExactMatch)
                    {
                        // This writes into the caller's dictionary, so queryParams reports
                        // isItemExactMatch as false after this call. The SQL is rebuilt with that
                        // value and run again with a "%code%" pattern.
                        queryParams["isItemExactMatch"] = false;
                        preSql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
                        List<SqlParameter> sqlParams2 = new List<SqlParameter>
                        {
                            new SqlParameter("@branchno", stockNo),new SqlParameter("@itemno", "%" + itemNo + "%")
                         };
                        lstItems = Repository.Database.SqlQuery<SSItemDTO>(preSql, sqlParams2.ToArray()).ToList();
                        lstItems = lstItems.Where(t => t.SeasonalGoods.Equals("0")).ToList();
                    }
                }
               
            }
            #endregion

            //为了形成弹窗选择
            if (lstItems.Count > 1)
            {
                // The key contains itemNo, an empty id and "cls", so the caller can open a picker
                // through LoadSelectItems with type "cls" and id "" and get this exact list.
                _cache.Add("SS_" + itemNo + "_" + "_" + "cls" + "_" + "ItemListCache", lstItems);
                return lstItems.Count;
            }
            else if (lstItems.Count == 1)
            {
                #region 进销存的商品属性验证
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // FilterItemNo decides whether the single match may take part in this kind of
                    // business. If it is rejected, msg names the item type from GetItemNoTypeDesc
                    // and the method returns 0.
                    lstItems = lstItems.Where(t => FilterItemNo(t, filterItemNoType)).ToList();
                    if (lstItems.Count == 0)
                    {
                        string strType = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + tmp_itemno + "】属于【"+ strType + "】,不允许"+ strType +"发生业务！";
                        return 0;
                    }
                }
                #endregion
            }
            else if (lstItems.Count == 0)
            {
                msg = "该商品【" + tmp_itemno + "】不存在或者无效！";
                return 0;
            }

            // Only one row can remain here, because the count greater than one and the count of
            // zero both return earlier.
            SSItemDTO itemDTOS = lstItems.First();

            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTOS, discount,
                bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
            return 1;
        }
        /// <summary>
        /// Enriches the chosen item in a fixed order. Price and promotion name are filled first,
        /// then the discount, then the DTO conversion, then the fresh-item quantity and amount, and
        /// RefreshItemDTO runs last on the finished values.
        /// </summary>
        private SSItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo,
            SSItemDTO itemDTO, string discount,
            bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName_new(itemDTO);

            //加载折扣
            if (!string.IsNullOrEmpty(discount))
            {
                // The discount string is parsed with Convert.ToDecimal, so non-numeric text raises
                // an exception here.
                itemDTO.num1 = Convert.ToDecimal(discount);
            }
           
            itemDTO = Convert2ItemDTO_New(itemDTO);

            //生鲜商品
            if (bFreshItem)
            {
                if (bFreshWgt)
                {
                    // For a weighed fresh code, real_qty takes the quantity parsed from the
                    // barcode. It is set after Convert2ItemDTO_New and before FreshItem, which
                    // receives the parsed amount.
                    itemDTO.real_qty = decFreshQty;
                }
            }
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }
    }
}
