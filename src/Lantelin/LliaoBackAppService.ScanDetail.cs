/*
 * Turns a scanned or typed barcode into one return-detail DTO. The scan method first decodes
 * barcodes that start with the configured fresh-produce prefix. It then builds an item query, with
 * or without place data, and narrows it by the scan conditions. A lone hit can still be rejected
 * by its combine status. The remaining items are validated, and the first one is enriched with
 * price, promotion names and an optional discount before conversion. getItemsEx repeats the same
 * enrichment order on a given item but produces an item DTO instead.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoBackAppService
    {
        /// <summary>
        /// 扫描或输入商品条码，负过渡业务子类应实现本方法
        /// </summary>
        /// <param name="stockNo">仓数号</param>
        /// <param name="itemNo">商品编码</param>
        /// <param name="count">数量</param>
        /// <param name="dicQueryParams">查询参数</param>
        /// <param name="curOperId">当前操作员ID</param>
        /// <param name="curBranchNo">当前机构号，即门店编码</param>
        /// <param name="detailDTO">返回明细DTO</param>
        /// <param name="msg">提示信息</param>
        /// <returns>是否成功</returns>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out LliaoBackDetailDTO detailDTO, ref string msg)
        {
            // The out parameter must be assigned on every path, so each early return of 0 leaves
            // it null.
            detailDTO = null;

            string freshNoHead = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);//取系统设置中生鲜条码标识

            string itemNoKey = "";
            bool isFreshItem = false;
            bool isFreshWeight = false;
            decimal freshAmt = 0;
            decimal freshWt = 0;
            //生鲜条码解析，转换商品编号和重量、金额
            if (!string.IsNullOrEmpty(freshNoHead) && itemNo.StartsWith(freshNoHead))
            {
                FreshItemParse(freshNoHead, itemNo.Trim(), ref itemNoKey, ref isFreshItem, ref isFreshWeight, ref freshAmt, ref freshWt);
                if (isFreshItem)
                    itemNo = itemNoKey;
            }
            List<string> itemNoList = new List<string>() { itemNo };
            IQueryable<InnerItemInfo> queryableItems = null;
            // Any non-empty value selects the place-aware query. A missing key, or a value that
            // converts to "", selects the plain query.
            string requirePlace = ((dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : ""));//是否需要位置信息,门店退货暂不需要位置信息
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryableItems = GetInQueryableItems(stockNo, curOperId, itemNoList);
            }
            else
            {//进货单明细扫描，需要在总部库存表中找位置信息
                queryableItems = GetInQueryableItemsWithPlaces(stockNo, curOperId, itemNoList);
            }

            var discount = ((dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : ""));//获取促销折扣
            var fltItemNoType = ((dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : ""));//获取过滤门店商品类型

            //查询条件表达式
            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = CreateScanWhereExpr(dicQueryParams);
            // Each expression is chained with Where, so all conditions must hold. A null or empty
            // list leaves the query unchanged. The query runs only at ToList below.
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var whereExpr in whereExprs)
                {
                    queryableItems = queryableItems.Where(whereExpr);
                }
            }
            List<InnerItemInfo> items = queryableItems.ToList();

            // The type filter applies only when exactly one item matched. With several matches, no
            // combine-status check happens here.
            if (items.Count == 1)
            {
                if (!string.IsNullOrEmpty(fltItemNoType))
                {
                    // The status is read before filtering because the list may become empty, and
                    // the message still needs the original value.
                    string strItemnoCombine = ((DistinctInnerItemInfo)items[0]).combine_sta;
                    // The check is a substring match, so the filter type only has to appear
                    // somewhere in combine_sta.
                    items = items.Where(x => x.combine_sta.Contains(fltItemNoType)).ToList();
                    if (items.Count == 0)
                    {
                        strItemnoCombine = GetItemNoTypeDesc(strItemnoCombine);
                        msg = "该商品【" + itemNo + "】属于【" + strItemnoCombine + "】,不允许" + strItemnoCombine + "发生业务！";
                        return 0;
                    }
                }
            }


            //检查商品数据
            List<InnerItemInfo> validItems = null;//商品
            // A result of 0 aborts the scan. The message is expected to come from the validator.
            int fret = ValidateItems(items, itemNo, out validItems, ref msg);
            if (fret == 0) return 0;


            InnerItemInfo defineitem = GetFirstItem(itemNo, validItems, null);

            if (defineitem != null)
            {

                // Price data is filled before the discount and before conversion, so the DTO
                // carries both.
                CompletePriceInfo((DistinctInnerItemInfo)defineitem, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName((DistinctInnerItemInfo)defineitem);

                // Convert.ToDecimal throws on text that is not numeric, so a malformed discount
                // ends the call with an exception.
                if (!string.IsNullOrEmpty(discount))
                {
                    ((DistinctInnerItemInfo)defineitem).num1 = Convert.ToDecimal(discount);//促销折扣，暂时存放在num1中
                }
                detailDTO = Convert2TDetailDTO((DistinctInnerItemInfo)defineitem);
                // count may be null, and then both quantities are null.
                detailDTO.real_qty = count;//门店退货数量为输入数量
                detailDTO.large_qty = count;//大量数量为实收数量，门店退货不考虑价格
                // Fresh adjustments run after the quantities are set, using the amount and weight
                // flag parsed above.
                FreshDeatil(detailDTO, isFreshItem, freshAmt, isFreshWeight);
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }

        /// <summary>
        /// The incoming itemDTO value is replaced by the conversion result. The item itself is
        /// mutated in place, including num1 when a discount is given.
        /// </summary>
        private LliaoBackItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, LliaoBackItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {

            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);
            if (!string.IsNullOrEmpty(discount))
            {
                item.num1 = Convert.ToDecimal(discount);//促销折扣，暂时存放在num1中
            }
            itemDTO = Convert2ItemDTO(item);
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);

            return itemDTO;
        }

    }
}
