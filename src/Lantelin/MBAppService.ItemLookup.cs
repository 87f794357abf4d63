/*
 * Looks up goods for a popup by store or warehouse number and an item number or name taken from a
 * parameter dictionary. GetItems first turns a fresh-produce barcode into its PLU code, then
 * widens the search text into a LIKE pattern, runs the SQL built by GetItemsByBaseWhereSQL and
 * returns how many rows matched. Only when exactly one row remains does it build itemDTO through
 * GetItemsEx. GetItemsEx fills in prices, completes codes and names, converts the item, applies
 * the parsed fresh-barcode values and refreshes the result, in that order. The static helpers are
 * one-line projections and filters over detail and item records.
 */
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    using AutoMapper;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Data;
    using EVMETOR.ESHOP5.PublicComponent;

    public partial class MBAppService
    {
        /// <summary>
        /// 根据门店号/仓库号、popPageSizeSet查询弹出页面需要的商品信息 
        /// </summary>
        /// <param name="stockNo">门店号/仓库</param>
        /// <param name="queryParams">弹出页面需要的查询参数（根据requirePlace）</param>
        /// <param name="curOperId">当前操作人编号</param>
        /// <param name="curBranchNo">当前分店编号</param>
        /// <returns>查询到的商品数量</returns>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out MBItemDTO itemDTO, ref string msg)
        {
            // The out parameter must be set on every path, so it stays null whenever the return
            // value is not 1.
            itemDTO = null;

            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // The original input is kept for the error messages, because itemNo may later be
            // replaced by the PLU or wrapped in wildcards.
            string orgItemNo = itemNo;
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            string requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;

            // 验证popPageSizeSet是否为Int
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;

            // 生鲜条码解析
            string sPlu = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            // The fresh-barcode prefix comes from the pos_plu_freshno system setting. An empty
            // setting turns parsing off.
            string sFreshPrefix = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            if ((!string.IsNullOrEmpty(sFreshPrefix)) && itemNo.StartsWith(sFreshPrefix))
            {
                // FreshItemParse returns the PLU, the fresh and weighed flags, and the amount and
                // quantity through ref parameters. itemNo is replaced only when the code is
                // recognised as a fresh item.
                FreshItemParse(sFreshPrefix, itemNo.Trim(), ref sPlu, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                if (bFreshItem)
                {
                    itemNo = sPlu;
                }
            }

            //如果商品条码为13位，则按照13位精确查询
            if (!string.IsNullOrEmpty(itemNo) && !SIConverter.IsHasChinese(itemNo) && (itemNo.Trim().Length == 13))
            {
                //如果为13为，则传入参数不变
            }
            else
            {
                // Unless exact matching is requested, a code of 10 or more characters without
                // Chinese becomes a prefix pattern, so "6901234567" becomes "6901234567%". Any
                // other text is matched anywhere, so "milk" becomes "%milk%", and an empty input
                // becomes "%%". A 13-character code is always left unchanged.
                if (!isItemExactMatch)
                {
                    // 是否精确匹配商品条码
                    if (!string.IsNullOrEmpty(itemNo) && itemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNo))
                    {
                        // 模糊商品条码查询前缀匹配
                        itemNo = itemNo + "%";
                    }
                    else
                    {// 名称全模糊匹配
                        itemNo = "%" + itemNo + "%";
                    }
                }
            }

            // 获取共同SQLParameters
            var queryParameters = new List<SqlParameter>()
            {
                 new SqlParameter("@branchno", stockNo),
                 new SqlParameter("@itemno", itemNo),
            };
            // 获取所有必须的查询SQL
            string querySql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

            // The SQL text is built separately but binds only @branchno and @itemno. The results
            // are loaded into a list so the count can be checked.
            var itemList = Repository.Database.SqlQuery<MBItemDTO>(querySql, queryParameters.ToArray()).ToList();
            if (itemList.Count > 1)
            {
                // When several rows match, only the count is returned and itemDTO stays null. The
                // filterItemNoType check does not run on this path.
                return itemList.Count;
            }
            else if (itemList.Count == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // The single row is dropped if its combine_sta equals the excluded type, and
                    // the caller then gets 0 and a message naming that type.
                    itemList = itemList.Where(x => x.combine_sta != filterItemNoType).ToList();
                    if (itemList.Count == 0)
                    {
                        string itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + orgItemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }
            else
            {
                if (itemList.Count == 0)
                {
                    msg = "该商品【" + orgItemNo + "】不存在或者无效！";
                    return 0;
                }
            }

            // Reached only when exactly one row remains.
            var item = itemList.First();
            // The fresh-barcode results are passed on so the amount, or the weight when bFreshWgt
            // is set, can be applied to the returned item.
            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, item, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
            return 1;
        }

        /// <summary>
        /// 根据查询结果执行更贴近UI返回格式的商品信息：如从总部价格表、门店价格表取得的价格信息
        /// </summary>
        /// <param name="stockNo">门店号/仓库号</param>
        /// <param name="queryParams">排除已经索引的商品条件</param>
        /// <param name="itemDTO">根据itemNo或商品名称查询返回的商品信息</param>
        /// <returns>查询返回的商品信息</returns>
        private MBItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, MBItemDTO itemDTO, string discount, bool bFreshItem,
                                             bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {

            // 补充价格信息
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            // 补全商品的零售价、会员价、采购价、平均毛利、商品条码
            CompleteProCodeName_new(itemDTO);

            // 转换以返回前端的商品DTO
            itemDTO = Convert2ItemDTO_New(itemDTO);

            //生鲜条码解析
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            //门店查询时处理返回信息
            RefreshItemDTO(itemDTO);

            // This may be a different instance from the argument, because Convert2ItemDTO_New
            // replaces itemDTO.
            return itemDTO;
        }

        #region 商品转换相关方法


        #endregion

        #region 获取价格区域

        /// <summary>
        /// 补全商品的零售价、会员价信息
        /// </summary>
        /// <param name="item">商品</param>
        /// <param name="stockNo">门店编号</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">当前操作人ID</param>
        /// <param name="curBranchNo">当前分店编号</param>
        private void CompletePriceInfo_new(MBItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {

            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            //总部的价格表
            var priceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "3");
            // Both price lists are looked up for this item and stock number with different table
            // type codes. sale_price is set only when the first list has a row. If neither list is
            // used, the item keeps the prices from the query.
            var salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                var salePrice = salePriceLst.FirstOrDefault();
                if (salePrice != null)
                {
                    item.sale_price = salePrice.price;
                }
            }

        }
        #endregion


        #region 从对象属性映射的Const方法

        /// <summary>
        /// Both this and the next selector return item_no, one used as the value and one as the
        /// key.
        /// </summary>
        static string GetDetailItemNo(t_ms_sheet_detail e) => e.item_no;

        static string GetDetailItemNoKey(t_ms_sheet_detail e) => e.item_no;

        /// <summary>
        /// True only when real_qty has a value and that value is zero. A null quantity gives false.
        /// </summary>
        static bool IsZeroRealQty(t_ms_sheet_detail x) => x.real_qty == 0 && x.real_qty != null;

        /// <summary>
        /// row_id is nullable, so keys from this selector can be null.
        /// </summary>
        static decimal? GetDetailRowId(MBDetailDTO p) => p.row_id;
        #endregion

        #region 从对象方法属性的Const方法

        static string GetInnerItemNo(InnerItemInfo e) => e.item_no;

        /// <summary>
        /// An item counts as saleable stock when sale_flag is not "2" and either item_stock or
        /// combine_sta is "1".
        /// </summary>
        static bool IsSaleableStockItem(InnerItemInfo e) => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1");
        #endregion
    }
}
