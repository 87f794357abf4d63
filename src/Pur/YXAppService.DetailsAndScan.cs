/*
 * Supplies the detail listing and the single-item scan lookup for this partial YXAppService.
 * GetDetails checks paging arguments, loads inner rows through GetInnerDetails, maps them with
 * GetDetailDTO and, in the sorted overload, reorders the mapped list. GetScanDetail turns a
 * scanned code into one detail DTO. It maps multi-form codes to their base item, parses weighed
 * barcodes by a configured prefix, builds and filters an item query, and checks the supplier and
 * the matches. It then fills price, unit, discount and weighed-item data and returns 1, or returns
 * 0 with msg set.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Pur
{
    using Common = EVMETOR.ESHOP5.Common;
    /// <summary>
    /// 虚单拣货 & 实单收货 共用的AppService
    /// </summary>
    public partial class YXAppService
    {
        public List<YXDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            // A null pageIndex or pageSize passes these checks and goes on to GetInnerDetails as
            // null; pageIndex 0 is accepted, pageSize 0 is not.
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", String.Format(Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", String.Format(Common.Message.ArgOutOfRange, ">0"));

            List<YXDetailDTO> details = new List<YXDetailDTO>();
            var datas = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var dataList = GetDetailDTO(datas, branchNo);
            // A null or empty mapping still yields an empty list, so callers never get null.
            if (dataList != null && dataList.Any())
            {
                details.AddRange(dataList);
            }

            return details;
        }

        public List<YXDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", String.Format(Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", String.Format(Common.Message.ArgOutOfRange, ">0"));

            List<YXDetailDTO> details = new List<YXDetailDTO>();
            var datas = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var dataList = GetDetailDTO(datas, branchNo);
            if (dataList != null && dataList.Any())
            {
                details.AddRange(dataList);
            }
            // OrderByDetailDTOList is curried, taking the list, then sort, then asc; it reorders
            // only the rows already fetched for this page, after the query was also given sort and
            // asc.
            details = OrderByDetailDTOList(details)(sort)(asc);
            return details;
        }

        /// <summary>
        /// 商品条码转换,可将多形态码转为基本码
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public string ItemConvert(string itemNo)
        {
            var t = itemNo;
            //刷多形态码的情况处理
            var tim = (from i in Repository.t_bd_item_info
                       join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                       where i.combine_sta == "4" && c.item_no == itemNo
                       select i.item_no).ToList();
            // The query joins items whose combine_sta is "4" to combsplit rows whose item_no is
            // the scanned code; with several matches the first is used, with none the scanned code
            // is returned unchanged.
            if (tim.Any())
            {
                t = tim.First();
            }
            return t;
        }


        /// <summary>
        /// 扫描明细操作
        /// </summary>
        /// <param name="stockNo">单据号</param>
        /// <param name="itemNo">商品编码（条码、简码、PLU码）</param>
        /// <param name="count">数量</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="detailDTO">返回明细</param>
        /// <param name="msg">返回消息</param>
        /// <returns>0-操作失败 1-操作成功</returns>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out YXDetailDTO detailDTO, ref string msg)
        {
            // Conversion runs before the weighed-prefix check, so a converted code is what gets
            // tested against the prefix.
            itemNo = ItemConvert(itemNo);
            detailDTO = null;
            var freshItemHead = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            var barcode = "";    //称重条码
            var bIsFresh = false;   //是否生鲜商品（称重条码）
            var isPriceWeight = false;  //是否称重件
            var itemValue = 0m; //称重商品价值（金额）
            var itemWeight = 0m;    //称重商品重量

            //如果是称重条码
            if (!string.IsNullOrEmpty(freshItemHead) && itemNo.StartsWith(freshItemHead))
            {
                // Only a parse that sets bIsFresh replaces itemNo with the parsed code; otherwise
                // the prefixed code is looked up as scanned.
                FreshItemParse(freshItemHead, itemNo.Trim(), out barcode, out bIsFresh, out isPriceWeight, out itemValue, out itemWeight);
                if (bIsFresh)   //如果是生鲜或称重
                {
                    itemNo = barcode; //扫描结果转为「barcode = 编码」
                }
            }

            var itemNos = new List<string>
            {
                itemNo
            };

            // Missing keys become empty strings, which selects the query without places and skips
            // the discount override below.
            var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            var discount = dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "";

            IQueryable<InnerItemInfo> query;
            //保存商品
            var items = new List<InnerItemInfo>();

            //获取货位信息
            if (string.IsNullOrEmpty(requirePlace))  //未要求货位名称
            {
                query = GetInQueryableItems(stockNo, curOperId, itemNos);
            }
            else //要求货位名称
            {
                query = GetInQueryableItemsWithPlaces(stockNo, curOperId, itemNos);
            }

            //根据dicQueryParams添加条件进Query
            var whereExprs = CreateScanWhereExpr(dicQueryParams);
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var whereExpr in whereExprs)
                {
                    // Each expression narrows the query further; nothing runs against the store
                    // until ToList below.
                    query = query.Where(whereExpr);
                }
            }

            // The supplier check runs before the query executes, so a failure returns 0 with msg
            // from ValidItemSup and no item lookup.
            if (ValidItemSup(itemNo, curOperId, dicQueryParams, ref msg) == 0)
            {
                return 0;
            }

            var innerItemInfos = query.ToList();
            // ValidateItems returns how many rows match and outputs them in items; zero ends the
            // scan with its msg.
            var itemCount = ValidateItems(innerItemInfos, itemNo, out items, ref msg);
            if (itemCount == 0) return 0;
            var item = GetFirstItem(itemNo, items, null);

            // For weighed items priced by weight, the parsed weight replaces the count passed in,
            // so real_qty below carries that weight.
            if (bIsFresh && isPriceWeight) count = itemWeight;

            //组装详情DTO
            if (item != null)
            {
                //完善价格信息
                CompletePriceInfo(item, stockNo, dicQueryParams, curOperId, curBranchNo);

                //完善单位信息
                CompleteProCodeName(item);

                if (!string.IsNullOrEmpty(discount))
                {
                    // Convert.ToDecimal throws on a discount that is not numeric.
                    item.num1 = Convert.ToDecimal(discount);
                }

                detailDTO = Convert2TDetailDTO(item);

                // Set after conversion, so count overrides any quantity Convert2TDetailDTO put on
                // the DTO; a null count stays null.
                detailDTO.real_qty = count;

                FreshDeatil(detailDTO, bIsFresh, itemValue, isPriceWeight);

                RefreshScanDetailDTO(detailDTO);

                return 1;
            }
            else
            {
                // itemNo here is the converted or parsed code, not always the raw scan.
                msg = string.Concat("商品【", itemNo, "】不存在！");
                return 0;
            }
        }
    }
}
