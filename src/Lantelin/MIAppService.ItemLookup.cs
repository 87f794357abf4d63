/*
 * Looks up one item for a stock point by its entered code and fills in its prices. It also lists
 * the component items of a bill of materials. GetItems turns the entered code into a query
 * pattern, handling fresh-item barcodes first. It runs the base query and continues only when
 * exactly one row matches. GetItemsEx then completes prices and codes, converts the row and
 * applies the fresh-barcode values. GetItemPeiFang runs its own query over BOM detail rows and
 * passes the result through the same list conversion.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MIAppService
    {

        //抽离获取单条商品信息
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo,
            out MIItemDTO itemDTO,ref string msg)
        {
            string itemno = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            // itemno_old keeps the code as entered, so the error messages below show it rather
            // than the pattern or fresh-item code it may be turned into.
            var itemno_old = itemno;
            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");
            string requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");
            string discount = Convert.ToString(queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "");
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            itemDTO = null;

            #region 特殊 鲜果商品 处理
            // "22" is passed as the default for the prefix setting; a non-empty prefix that the
            // entered code starts with sends the code through FreshItemParse.
            string pos_plu_freshno = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string freshNo = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;
            if (!string.IsNullOrEmpty(pos_plu_freshno) && itemno.StartsWith(pos_plu_freshno))
            {
                FreshItemParse(pos_plu_freshno, itemno.Trim(), ref freshNo, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);

                // Only when the parse recognises a fresh item is the lookup code replaced by the
                // extracted item code; the amount, quantity and weight flag are kept for
                // GetItemsEx.
                if (bFreshItem == true)
                {
                    itemno = freshNo;
                }
            }
            #endregion
            //精确查询，条码位数为13的处理
            if (!string.IsNullOrEmpty(itemno) && !SIConverter.IsHasChinese(itemno) && itemno.Trim().Length == 13)
            {

            }
            else
            {
                // A 13-character code that IsHasChinese reports as free of Chinese skips all of
                // this and is matched as typed. Otherwise, unless exact matching was asked for,
                // codes of 10 or more characters become a prefix pattern and shorter or Chinese
                // input a contains pattern: "690123" becomes "%690123%", and "6901234567" becomes
                // "6901234567%".
                if (!isItemExactMatch)
                {

                    if (!string.IsNullOrEmpty(itemno) && itemno.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemno))
                    {
                        itemno = itemno + "%";
                    }
                    else
                    {
                        itemno = "%" + itemno + "%";
                    }
                }
            }

            // The pattern is bound as @itemno and the stock number as @branchno; the SQL text
            // comes from GetItemsByBaseWhereSQL, which also receives the raw query parameters.
            List<SqlParameter> itemsParameterList = new List<SqlParameter>
            {
                new SqlParameter("@branchno",stockNo),
                new SqlParameter("@itemno",itemno)
            };
            string sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            var opItems = Repository.Database.SqlQuery<MIItemDTO>(sql, itemsParameterList.ToArray()).ToList();
            // Several matches return their count with itemDTO still null and msg untouched, so a
            // caller can tell an ambiguous code from a miss, which returns 0 with a message.
            if (opItems.Count > 1)
            {
                return opItems.Count;
            }
            else if (opItems.Count == 1)
            {
                // The type filter applies only to a single match: its combine_sta must equal
                // filterItemNoType, otherwise the item is rejected with a message built from the
                // type description.
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    opItems = opItems.Where(e => e.combine_sta == filterItemNoType).ToList();
                    if (opItems.Count == 0)
                    {
                        var typeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemno_old + "】属于【" + typeDesc + "】,不允许" + typeDesc + "发生业务！";
                        return 0;
                    }
                }
            }
            else if (opItems.Count == 0)
            {
                msg = "该商品【" + itemno_old + "】不存在或者无效！";
                return 0;
            }

            // Reached only with exactly one row, either unfiltered or one that passed the type
            // filter.
            var rs = opItems.First();
            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, rs, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
            return 1;
        }

        /// <summary>
        /// 获取单品完善的信息
        /// </summary>
        /// <returns></returns>
        private MIItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, 
            MIItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {

            // Prices and product codes are completed on the queried row before it is converted.
            CompletePriceInfo_new(itemDTO,stockNo, queryParams, curOperId, curBranchNo);

            CompleteProCodeName_new(itemDTO);

            // From here on the object returned by the conversion is used, so the fresh-barcode
            // values and the final refresh apply to it, and it is what GetItems hands back.
            itemDTO = Convert2ItemDTO_New(itemDTO);


            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        
        /// <summary>
        /// Projects each row into a new MIItemDTO carrying only the listed fields. Null amounts in
        /// item_price, tax, price, cost_price, sale_price and stock_qty become 0. spec and tax come
        /// from the purchase columns and cost_price from item_cost. Every other column, such as
        /// real_qty or the vip and base prices selected by GetItemPeiFang, keeps its default in the
        /// result.
        /// </summary>
        private List<MIItemDTO> Convert2ItemDTO_New(List<MIItemDTO> items)
        {
            var item = items
                .Select(q => new MIItemDTO()
                { item_no = q.item_no,
                    item_name=q.item_name,
                    item_rem=q.item_rem,
                    item_supcust=q.item_supcust,
                    item_subno=q.item_subno,
                    item_size=q.item_size,
                    item_price = q.item_price == null ? 0 : q.item_price,
                    spec = q.purchase_spec,
                    tax = q.purchase_tax == null ? 0 : q.purchase_tax,
                    unit_no = q.unit_no,
                    pro_code1=q.pro_code1,
                    pro_code2=q.pro_code2,
                    pro_code3=q.pro_code3,
                    pro_code4=q.pro_code4,
                    pro_code5=q.pro_code5,
                    pro_code6=q.pro_code6,
                    stock_type=q.stock_type,
                    price = q.price == null ? 0 : q.price,
                    day_clean=q.day_clean,
                    cost_price = q.item_cost == null ? 0 : q.item_cost,
                    combine_sta=q.combine_sta,
                    sale_price=q.sale_price==null?0:q.sale_price,
                    product_area=q.product_area,
                    valid_days=q.valid_days,
                    stock_qty = q.stock_qty == null ? 0 : q.stock_qty,
                    box_conn_qty=q.box_conn_qty
                }).ToList();
            return item;

        }


        /// <summary>
        /// 完善 item 价格信息
        /// </summary>
        /// <param name="item">单个商品信息</param>
        /// <param name="stockNo">仓库号或门店号</param>
        private void CompletePriceInfo_new(MIItemDTO item, string stockNo,
            Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            // Both lookups are for this one item at stockNo and differ only in the third argument
            // passed to getItemPriceBase; only the first row of each result is used.
            var ccc = getItemPriceBase(new List<string> { item.item_no }, stockNo, "3");
            var promotionPrice = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");

            // sale_price is overwritten only when both lookups return a row; if the "3" lookup is
            // empty, neither price changes even when the "2" lookup found one. Example: "3" gives
            // 12.50 and "2" gives 9.90, so price becomes 12.50 and sale_price 9.90; with "3"
            // empty, both keep their queried values.
            if (ccc.Any())
            {
                item.price = ccc.First().price;
                if (promotionPrice.Any())
                {
                    item.sale_price = promotionPrice.First().price;
                }
            }
        }

        /// <summary>
        /// Returns the component rows of the bill of materials whose bom_no equals itemno, with
        /// each component's details, branch prices and stock for branchno.
        /// </summary>
        public List<MIItemDTO> GetItemPeiFang(string branchno, string itemno)
        {
            // Both real_qty and large_qty carry the BOM line's Unit_qty. Branch price columns
            // override the item's own values where a branch row exists, and the supplier is taken
            // from that row. Stock is summed and avg_cost averaged per item over the branch's
            // stock rows, so that join adds at most one row per component. Components with
            // sale_flag or status '2', or with neither item_stock '1' nor combine_sta '1', are
            // left out. Because these conditions test ii, BOM lines with no matching item row drop
            // out as well.
            string sqlString1 = @" select  a.Unit_qty  AS real_qty, a.Unit_qty AS large_qty,
    ISNULL(ic.item_clsname, '') AS item_clsname,
    ISNULL(ibr.item_brandname, '') AS item_brandname,
    ISNULL(ibr.item_brand, '') AS item_brand,
    ii.item_no,
    ii.item_name,
    ii.item_subno,
    ii.item_size,
    ii.price AS item_price,
    ii.item_sup_flag,
    ii.item_rem,
    ii.item_supcust,
    ii.item_clsno,
    ii.item_brand,
    ii.unit_no,
    ii.package_ratio,
    ii.pro_code1,
    ii.pro_code2,
    ii.pro_code3,
    ii.pro_code4,
    ii.pro_code5,
    ii.pro_code6,
    ISNULL(ii.pro_code7, '') AS pro_code7,
    ISNULL(ii.pro_code8, '') AS pro_code8,
    ISNULL(ii.pro_code9, '') AS pro_code9,
    ii.purchase_spec,
    ii.shipment_spec,
    ii.combine_sta,
    ii.item_stock,
    ii.status,
    ii.try_flag,
    ii.product_area,
    ii.box_conn_qty,
    ISNULL(bp.branch_no, '') AS branch_no,
    ii.price AS price,
    ISNULL(bp.vip_price, ii.scheme_price) AS scheme_price,
    ISNULL(bp.vip_price, ii.vip_price) AS vip_price,
    ISNULL(bp.vip_price2, ii.vip_price2) AS vip_price2,
    ISNULL(bp.vip_price3, ii.vip_price3) AS vip_price3,
    ISNULL(bp.vip_price4, ii.vip_price4) AS vip_price4,
    ISNULL(bp.vip_price5, ii.vip_price5) AS vip_price5,
    ISNULL(bp.base_price1, ii.base_price1) AS base_price1,
    ISNULL(bp.base_price2, ii.base_price2) AS base_price2,
    ISNULL(bp.base_price3, ii.base_price3) AS base_price3,
    ISNULL(bp.base_price4, ii.base_price4) AS base_price4,
    ISNULL(bp.base_price5, ii.base_price5) AS base_price5,
    ISNULL(bp.base_price6, ii.base_price6) AS base_price6,
    ISNULL(bp.base_price7, ii.base_price7) AS base_price7,
    ISNULL(bp.base_price8, ii.base_price8) AS base_price8,
    ii.base_price AS base_price,
    ii.sale_price AS sale_price,
    '' AS place_no,
    '' AS place_name,
    ISNULL(bs.stock_qty, 0) AS stock_qty,
    ISNULL(ii.day_clean, '0') AS day_clean,
    ii.build_date,
    ii.purchase_tax,
    ii.sale_tax,
    ISNULL(bp.sale_flag, ii.sale_flag) AS sale_flag,
    ii.valid_days,
    ISNULL(bp.supcust_no, '') AS main_supcust,
    ISNULL(bs.avg_cost, 0) AS avg_cost,
    sup.sup_name,
    ii.not_sale_days,
    ii.stock_type,
    ii.measure_flag
FROM t_bd_item_bom_detail as a 
    left join t_bd_item_info ii WITH (NOLOCK) ON a.item_no = ii.item_no 
    LEFT JOIN t_bd_item_cls ic WITH (NOLOCK)
        ON ic.item_clsno = ii.item_clsno
    LEFT JOIN t_bd_item_brand ibr WITH (NOLOCK)
        ON ibr.item_brand = ii.item_brand
    LEFT JOIN t_pc_branch_price bp WITH (NOLOCK)
        ON bp.item_no = ii.item_no
           AND bp.branch_no = @branchno
    LEFT JOIN t_bd_supcust_info sup WITH (NOLOCK)
        ON sup.supcust_no = bp.supcust_no
    LEFT JOIN
    (
        SELECT item_no,
               SUM(stock_qty) AS stock_qty,
               AVG(avg_cost) AS avg_cost
        FROM t_im_branch_stock ibs
        WHERE ibs.branch_no = @branchno
        GROUP BY item_no
    ) bs
        ON bs.item_no = ii.item_no
WHERE 1 = 1
      AND ii.sale_flag != '2'
      AND (
              ii.item_stock = '1'
              OR ii.combine_sta = '1'
          )
and a.bom_no = @itemno AND ii.status != '2'
      ";
            // Null arguments are sent as DBNull. Under default ANSI null handling, a NULL @itemno
            // matches no BOM line. A NULL @branchno matches no branch price or stock row, so those
            // columns fall back to item values and 0.
            List<SqlParameter> parameterList = new List<SqlParameter>
            {
                new SqlParameter("@branchno", (object)branchno ?? DBNull.Value),
                new SqlParameter("@itemno", (object)itemno ?? DBNull.Value)
            };
            var items =Repository.Database.SqlQuery<MIItemDTO>(sqlString1, parameterList.ToArray()).ToList();
            // Rows are reshaped by the same list conversion before returning, so only the fields
            // it copies reach the caller; no match gives an empty list.
            items = Convert2ItemDTO_New(items);
            return items;
        }
    }
}
