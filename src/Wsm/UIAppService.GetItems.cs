/*
 * Looks up one item for a stock location from a scanned or typed code and fills in its prices.
 * GetItems reads the query dictionary, reduces a fresh-goods barcode to its item code through
 * FreshItemParse, turns the code into a LIKE pattern unless exact matching applies, runs the base
 * SQL and keeps only rows whose SeasonalGoods is "1". When several rows match, they are cached for
 * a pop-up and their count is returned. A single match goes through GetItemsEx, which completes
 * prices, copies the row into a new DTO carrying the discounted valid price, and applies the fresh
 * weight and amount. ConvertToDTO and the list overload of Convert2ItemDTO_New map DataTable rows
 * and adjust lists in place.
 */
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Infrastructure;



using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Cache;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UIAppService
    {
        /// <summary>
        /// 查询商品信息
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override int GetItems(string stockNo, Dictionary<string, Object> queryParams, string curOperId, string curBranchNo, out RIItemDTO itemDTO, ref string msg)
        {
            // The out value stays null on every path that returns 0 or a count above 1; only the
            // single-match path assigns it.
            itemDTO = null;

            var itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            // Keeps the code as typed, before fresh parsing and wildcards, so the error messages
            // show what the user entered.
            var tempItemNo = itemNo;

            var filter_item_no_type = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");
            var ri_supply_no = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");
            var discount = Convert.ToString(queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "");
            // Missing keys fall back to defaults: exact match off and a pop-up page size of 200.
            var bItemExactMatch = Convert.ToBoolean(queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false);
            var popPageSizeSet = Convert.ToInt32(queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200);

            // 自编商品 插入 生鲜定义时
            string frshcode = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string strItemNotemp = "";

            bool blnFreshItem = false;     //生鲜商品
            bool blnFreshWgt = false;     //含有重量条码
            decimal decFreshAmt = 0;//金额
            decimal decWgt = 0;//重量   

            // Only codes beginning with the configured fresh prefix are parsed; the parse also
            // yields amount and weight, which are passed on to GetItemsEx.
            if (!string.IsNullOrEmpty(frshcode) && itemNo.StartsWith(frshcode))
            {
                FreshItemParse(frshcode, itemNo.Trim(), ref strItemNotemp, ref blnFreshItem, ref blnFreshWgt, ref decFreshAmt, ref decWgt);

                if (blnFreshItem)
                {
                    // When the code is recognised as fresh, the lookup uses the parsed item code
                    // instead of the full barcode.
                    itemNo = strItemNotemp;
                }
            }

            // A 13-character code without Chinese characters is used as-is with no wildcard,
            // whether or not exact matching was requested.
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) &&  itemNo.Trim().Length == 13)
            {
            }
            else
            {
                if (!bItemExactMatch)
                {
                    // Long codes get only a trailing wildcard, so "1234567890" becomes
                    // "1234567890%" and matches by prefix; shorter codes and names get wildcards
                    // on both sides and match anywhere.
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

            var sqlArr = new List<SqlParameter>(){
                new SqlParameter("@branchno",stockNo),     
                new SqlParameter("@itemno",itemNo) 
            };

            // The branch is stored on the instance field before the base SQL is built.
            _curBranchNo = curBranchNo;

            var sql = this.GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

            if (itemNo != "")
            {
                // Rows whose item_no equals @itemno get the sort key '' and come before all
                // others; the remaining rows sort by item_no.
                sql += " order by case when ii.item_no = @itemno then '' else ii.item_no END ";
            }

            var items = Repository.Database.SqlQuery<RIItemDTO>(sql, sqlArr.ToArray()).ToList();
            // Only rows whose SeasonalGoods is "1" are kept; every later count check applies to
            // this filtered list.
            items = items.Where(t => t.SeasonalGoods.Equals("1")).ToList();

            #region 模糊查询匹配度

            // 查询当前配置的结果（0.模糊 1...精确）
            var exactOrVague = base.sysSetSrv.GetSystemValByVarId("exact_or_vague", "0", true);
            // With the setting at "1", an exact code hit wins over wildcard hits. For example,
            // "1234567890%" may return 1234567890 and 12345678901, and only 1234567890 is kept.
            if (!string.IsNullOrEmpty(exactOrVague) && exactOrVague == "1")
            {
                var temp = itemNo.Replace("%", "");
                var itemNos = items.Select(t => t.item_no).ToList();
                var nos = string.Join("|", itemNos.ToArray());
                var vagueItems = items.Where(t => t.item_no == temp).ToList();

                if (vagueItems.Count > 0)
                {
                    items = vagueItems;
                }
                else
                {
                    if (bItemExactMatch)
                    {
                        // This writes into the caller's dictionary, so the caller sees the flag as
                        // false after the call; the SQL is then rebuilt as a wildcard query.
                        queryParams["isItemExactMatch"] = false;
                        sql = this.GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

                        var vagueSqlArr = new List<SqlParameter>(){
                            new SqlParameter("@branchno",stockNo),     
                            new SqlParameter("@itemno","%" + itemNo + "%") 
                        };

                        items = Repository.Database.SqlQuery<RIItemDTO>(sql, vagueSqlArr.ToArray()).ToList();
                        items = items.Where(t => t.SeasonalGoods.Equals("1")).ToList();
                    }
                }
            }

            #endregion

            // With several matches, the list is cached under a key built from the search pattern
            // and the count is returned, leaving itemDTO null.
            if (items.Count > 1)
            { 
                // 弹窗
                _cache.Add("RI_" + itemNo + "__cls_ItemListCache", items);

                return items.Count;
            }
            else
            {
                if (items.Count == 1)
                {
                    // A single match must also have the requested settlement type; otherwise the
                    // call fails with a message naming that type.
                    if (!string.IsNullOrEmpty(filter_item_no_type))
                    {
                        items = items.Where(t => t.SettlementTypes == filter_item_no_type).ToList();
                        if (items.Count == 0)
                        {
                            var typeName = GetItemNoTypeDesc(filter_item_no_type);
                            msg = "该商品【" + tempItemNo + "】属于【" + typeName + "】,不允许" + typeName + "发生业务！";
                            return 0;
                        }
                    }
                }
                else if (items.Count == 0)
                {
                    msg = "该商品【" + tempItemNo + "】不存在或者无效！";
                    return 0;
                }


                // At this point the list holds exactly one row.
                var item = items.First();
                itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, item, discount, blnFreshItem, blnFreshWgt, decFreshAmt, decWgt);

                return 1;
            }
        }


        /// <summary>
        /// 查询商品信息补充
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="discount"></param>
        /// <param name="bFreshItem"></param>
        /// <param name="bFreshWgt"></param>
        /// <param name="decFreshAmt"></param>
        /// <param name="decFreshQty"></param>
        /// <returns></returns>
        private RIItemDTO GetItemsEx(string stockNo, Dictionary<string, Object> queryParams, string curOperId, string curBranchNo, RIItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            // Prices must be filled in before conversion, because Convert2ItemDTO_New reads
            // base_price to work out valid_price.
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName_new(itemDTO);

            if (!string.IsNullOrEmpty(discount))
            {
                // The discount goes into num1 before conversion, where it multiplies base_price. A
                // non-numeric string makes Convert.ToDecimal throw FormatException.
                itemDTO.num1 = Convert.ToDecimal(discount);
            }

            // From here on, itemDTO refers to a new object; fields not copied by the conversion,
            // such as num1, keep their defaults on it.
            itemDTO = Convert2ItemDTO_New(itemDTO);

            if (bFreshItem && bFreshWgt)
            {
                // For a weight barcode, the parsed weight becomes the real quantity.
                itemDTO.real_qty = decFreshQty;
            }

            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            RefreshItemDTO(itemDTO);  
            return itemDTO;
        }

        /// <summary>
        /// 补充 商品 价格信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        private void CompletePriceInfo_new(RIItemDTO item, string stockNo, Dictionary<string, Object> queryParams, string curOperId, string curBranchNo)
        {
            // The dictionary must contain "supplyNo" holding a string; a missing key throws
            // KeyNotFoundException.
            var supplyNo = (string)queryParams["supplyNo"];

            // Each lookup is for this one item. The first returned price is used, and an empty
            // result leaves the queried value unchanged.
            var listBase = GetBasePrice(stockNo, supplyNo, new List<string>() { item.item_no });
            var ListSale = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            var ListCost = GetAvgCost(new List<string>() { item.item_no }, stockNo);

            if (listBase.Any())
            {
                item.base_price = listBase.First().price;
            }

            if (ListSale.Any())
            {
                item.sale_price = ListSale.First().price;
            }

            if (ListCost.Any())
            {
                item.avg_cost = ListCost.First().price;
            }
        }

        /// <summary>
        /// 商品信息转换
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private List<RIItemDTO> ConvertToDTO(DataTable data)
        {
            var items = new List<RIItemDTO>();
            foreach (DataRow dr in data.Rows)
            {
                var item = new RIItemDTO();
                item.item_no = dr["item_no"].ToString();
                item.item_name = dr["item_name"].ToString();
                item.item_subno = dr["item_subno"].ToString();
                item.item_rem = dr["item_rem"].ToString();
                item.unit_no = dr["unit_no"].ToString();
                item.item_size = dr["item_size"].ToString();
                // purchase_spec is read through ToString and then parsed as a decimal.
                item.spec = Convert.ToDecimal(dr["purchase_spec"].ToString());
                item.base_price = Convert.ToDecimal(dr["base_price"]);
                item.tax = Convert.ToDecimal(dr["sale_tax"]);
                item.sale_price = Convert.ToDecimal(dr["sale_price"]);
                item.pro_code1 = dr["pro_code1"].ToString();
                item.pro_code2 = dr["pro_code2"].ToString();
                item.pro_code3 = dr["pro_code3"].ToString();
                item.pro_code4 = dr["pro_code4"].ToString();
                item.pro_code5 = dr["pro_code5"].ToString();
                item.pro_code6 = dr["pro_code6"].ToString();
                item.pro_code7 = dr["pro_code7"] == null ? "" : dr["pro_code7"].ToString();
                item.pro_code8 = dr["pro_code8"] == null ? "" : dr["pro_code8"].ToString();
                item.pro_code9 = dr["pro_code9"] == null ? "" : dr["pro_code9"].ToString();
                item.stock_type = dr["stock_type"].ToString();
                item.stock_qty = Convert.ToDecimal(dr["stock_qty"]);
                item.item_clsno = dr["item_clsno"].ToString();
                item.item_brand = dr["item_brand"].ToString();
                item.cost_price = Convert.ToDecimal(dr["avg_cost"]);
                // Cost amount always starts at zero here.
                item.cost_amt = 0;
                item.main_supcust = dr["main_supcust"].ToString();
                item.valid_days = Convert.ToInt32(dr["valid_days"]);
                // Values outside the Int16 range throw OverflowException.
                item.not_sale_days = Convert.ToInt16(dr["not_sale_days"]);
                item.place_no = dr["place_no"].ToString();
                item.place_name = dr["place_name"].ToString();
                item.vip_price = Convert.ToDecimal(dr["vip_price"]);
                item.combine_sta = dr["combine_sta"].ToString();
                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// 商品信息转换2
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private List<RIItemDTO> Convert2ItemDTO_New(List<RIItemDTO> items)
        {
            foreach (var item in items)
            {
                // Updates each list element in place and returns the same list. com_price is
                // valid_price times spec: 2.5 with a null spec gives 2.5, and a null valid_price
                // gives 0.
                item.cost_price = item.avg_cost ?? 0;
                item.tax = item.sale_tax;
                item.cost_amt = 0;
                item.spec = item.purchase_spec;
                item.com_price = (item.valid_price ?? 0) * (item.spec ?? 1);
            }
            return items;
        }

        private RIItemDTO Convert2ItemDTO_New(RIItemDTO item)
        {
            // Builds a new DTO from the source. purchase_spec becomes spec, sale_tax becomes tax
            // and avg_cost becomes cost_price. valid_price is base_price when num1 is null,
            // otherwise base_price × num1; for example, base 20 with num1 0.8 gives 16.
            var result = new RIItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_rem = item.item_rem,
                unit_no = item.unit_no,
                item_size = item.item_size,

                spec = item.purchase_spec,
                base_price = item.base_price,
                tax = item.sale_tax,
                sale_price = item.sale_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                stock_qty = item.stock_qty,
                item_clsno = item.item_clsno,
                item_brand = item.item_brand,
                cost_price = item.avg_cost,
                main_supcust = item.main_supcust,
                valid_days = item.valid_days,
                place_no = item.place_no,
                place_name = item.place_name,
                price = item.price,
                vip_price = item.vip_price,
                valid_price = item.num1 == null ? item.base_price : (item.base_price * item.num1),
                item_clsname = item.item_clsname,
                item_brandname = item.item_brandname,
                package_ratio = item.package_ratio,
                box_conn_qty = item.box_conn_qty
            };
            return result;
        }
    }
}
