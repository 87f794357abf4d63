/*
 * Turns looked-up item rows into a validation result, decodes in-store fresh-goods barcodes,
 * builds item search queries and writes special-price sale flow rows. ValidateItems collapses
 * candidate rows with DistinctQueryableItems, checks a single hit with CheckItemIsValid and
 * filters several hits with GetValidItems. FreshItemParse hands fixed-position barcode slicing to
 * DoFreshItemParse. DoFreshItemParse reads the barcode layout and decimal settings through
 * _sysSetSrv, GetAmountCfg and GetWeightCfg, and checks the decoded code against Repository.
 * GetLikeQueryableItems narrows GetAllQueryableItems by one search text, and SaveSpeSaleFlow maps
 * DTOs to entities and saves them through the same Repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 专柜(供应商)参与特价活动场景
    /// </summary>
    public partial class VSAppService
    {
        #region valid item

        /// <summary>
        /// Returns 0 for an empty list or a rejected single item, with msg explaining why. It
        /// returns 1 when exactly one distinct item passes. Otherwise it returns the distinct
        /// count, and validItems holds only the filtered rows.
        /// </summary>
        protected virtual int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so it gets the "not found" message below.
            items = items ?? new List<InnerItemInfo>();

            //==============================
            //首先校验items的有效性
            //==============================
            if (items.Count == 0)//查询不到商品
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            //==============================
            //接着校验items中全部商品的正确性
            //==============================
            List<DistinctInnerItemInfo> dimis = DistinctQueryableItems(items);
            // The single-item test uses the distinct count, not items.Count, so several rows that
            // collapse to one distinct entry are handled here through the first raw row.
            if (dimis.Count == 1)//查询到唯一一个商品
            {
                InnerItemInfo iii = items.First();
                if (!CheckItemIsValid(iii, ref msg))
                {
                    return 0;
                }
                validItems.Add(iii);
                return 1;
            }
            else
            {
                //查询到多个商品，经过筛选，排除已淘汰的商品和无库存的商品
                validItems = GetValidItems(items);
                // Callers get the distinct count even when GetValidItems drops rows, so
                // validItems.Count can be lower, including zero.
                return dimis.Count; //出错或存在多个可用的商品 
            }
        }
        /// <summary>
        /// Keeps rows whose sale_flag is not "2" and whose item_stock or combine_sta equals "1", in
        /// input order.
        /// </summary>
        protected virtual List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            
            List<InnerItemInfo> validItems = items.Where(e => (e.sale_flag != "2"
                                && ((e.item_stock == "1") || (e.combine_sta == "1")))).ToList();
            return validItems;
        }

        /// <summary>
        /// Only sale_flag is checked: any value other than "2" passes, and msg is left untouched on
        /// success.
        /// </summary>
        protected virtual bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.sale_flag == "2")//item has been cancelled
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }
        
        #endregion valid item
        /// <summary>
        /// Every output starts cleared, so an early exit leaves a non-fresh result unless a branch
        /// already set a field. The length, raw value and scale factors are worked in locals and
        /// then discarded.
        /// </summary>
        public virtual void FreshItemParse(string strFreshNo, string itemNo,
            out string strFreshItem, out bool bFreshItem, out bool bFreshWgt, out decimal decFreshAmt, out decimal decFreshQty)
        {
            strFreshItem = "";
            bFreshItem = false;
            bFreshWgt = false;
            decFreshAmt = 0;
            decFreshQty = 0;

            Int32 iFreshLen = 0;
            String strValue = "";
            decimal decAmtPercent = 0;
            decimal decWgtPercent = 0;

            DoFreshItemParse(strFreshNo, itemNo
                                            , ref strFreshItem, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty
                                            , ref iFreshLen, ref strValue, ref decAmtPercent, ref decWgtPercent);
        }

        /// <summary>
        /// strFreshNo supplies only its length, which is the number of leading characters skipped
        /// before the item code. Any exception, such as Substring on a too-short code or Convert on
        /// non-digits, resets the five outputs in the catch block.
        /// </summary>
        private void DoFreshItemParse(string strFreshNo, string itemNo
                                        , ref string strFreshItem, ref bool bFreshItem, ref bool bFreshWgt, ref decimal decFreshAmt, ref decimal decFreshQty
                                        , ref Int32 iFreshLen, ref String strValue, ref decimal decAmtPercent, ref decimal decWgtPercent
                                        )
        {
            try
            {
                // The format falls back to "0/0". A leading "1" with a '/' after it selects the
                // quantity layout, and the number after the '/' gives the quantity field width.
                string strFmt = _sysSetSrv.GetSystemValByVarId("pos_plu_id_format", "0/0");
                string itemSubNo = null;
                /*从SYSTEM_VAR中获取小数位数, （金额的小数位数(0表示分，1表示角) 数量的小数位数）
                            由于SYSTEM_VAR中第一个小数位数存的是（0表示分，1表示角)，所以要转换下
                */

                decAmtPercent = System.Convert.ToDecimal(Math.Pow(10, System.Convert.ToInt32(GetAmountCfg())));
                string expd = GetWeightCfg();

                // Only "0", "1", "3" and "4" keep their own digit count; "2" and any other value
                // fall to 2.
                switch (expd)
                {
                    case "0":    //5位裸码   1KG
                        decWgtPercent = 0;
                        break;
                    case "1":    //6位裸码   0.1KG
                        decWgtPercent = 1;
                        break;
                    case "3":    //7位裸码   0.001KG
                        decWgtPercent = 3;
                        break;
                    case "4": //8位裸码   0.0001KG
                        decWgtPercent = 4;
                        break;
                    default: //2    7位裸码   0.01KG
                        decWgtPercent = 2;
                        break;
                }
                // The digit count becomes a scale factor: e.g. 3 gives 1/10^3 = 0.001, so a raw
                // quantity of 1500 later becomes 1.5.
                decWgtPercent = System.Convert.ToDecimal(1 / System.Math.Pow(10, System.Convert.ToDouble(decWgtPercent)));

                int itemNoLen = itemNo.Length;
                if (strFmt.Length > 2 && strFmt.IndexOf('/') > 0)
                {
                    if (strFmt.Substring(0, 1) == "1")
                    {
                        int.TryParse(strFmt.Substring(2), out iFreshLen);
                        // Normalises the length so a quantity code meets the 13 test: with "1/6",
                        // a 14-character code gives 14 - (6 - 5) = 13. A failed parse leaves
                        // iFreshLen at 0 and adds 5 instead.
                        itemNoLen -= (iFreshLen - 5);//采用其它数量条码时，条码长度必须一致
                    }
                }


                // bFreshItem is set before the format is checked, so a format that fails those
                // checks, or a zero width, returns a fresh result with an empty item code.
                if (itemNoLen == 13)//13位普通生鲜码  
                {
                    bFreshItem = true;
                    if (strFmt.Length > 2 && strFmt.IndexOf('/') > 0)
                    {
                        if (strFmt.Substring(0, 1) == "1")//数量生鲜条码
                        {
                            if (iFreshLen > 0)
                            {
                                bFreshWgt = true;
                                // The item code runs from the prefix up to the quantity field,
                                // leaving one trailing character. E.g. with prefix length 1, width
                                // 6 and 14 characters: item is positions 1-6, quantity is
                                // positions 7-12, and position 13 is unread.
                                strFreshItem = itemNo.Substring(strFreshNo.Length, itemNo.Length - strFreshNo.Length - iFreshLen - 1);
                                decFreshQty = System.Convert.ToDecimal(itemNo.Substring(strFreshNo.Length + strFreshItem.Length, iFreshLen));
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            bFreshWgt = false;
                            // In the amount layout, the item code ends before position 7, the
                            // price is positions 7-11, and itemSubNo is positions 11-12.
                            strFreshItem = itemNo.Substring(strFreshNo.Length, 7 - strFreshNo.Length); /*只取7位*/
                            itemSubNo = itemNo.Substring(11, 2); //商品资料 + 商品附码【被压单位的商品资料】
                            decFreshAmt = System.Convert.ToDecimal(itemNo.Substring(7, 5));
                            // Amount digits are scaled by 10^GetAmountCfg(): e.g. setting 2 turns
                            // "01250" into 1250 / 100 = 12.5.
                            decFreshAmt = decFreshAmt / decAmtPercent;
                        }
                    }
                }
                else if (itemNoLen == 18)//18位特殊生鲜码
                {
                    // The 18-character layout always carries both an amount (positions 7-11) and a
                    // quantity (positions 12-16).
                    bFreshItem = true;
                    bFreshWgt = true;
                    strFreshItem = itemNo.Substring(strFreshNo.Length, 7 - strFreshNo.Length);
                    itemSubNo = itemNo.Substring(11, 2);//商品资料 + 商品附码【被压单位的商品资料】
                    decFreshAmt = System.Convert.ToDecimal(itemNo.Substring(7, 5));
                    decFreshQty = System.Convert.ToDecimal(itemNo.Substring(12, 5));

                    decFreshAmt = decFreshAmt / decAmtPercent;
                    // A zero or negative value clears both flags but leaves strFreshItem, amount
                    // and quantity as parsed.
                    if (decFreshAmt <= 0 || decFreshQty <= 0)  //金额或数量为0时，按非生鲜码
                    {
                        bFreshItem = false;
                        bFreshWgt = false;
                        return;
                    }
                }
                else
                {
                    return;
                }

                string freshItemNo = strFreshItem;
                // Looks up the decoded item code exactly; if no row matches, the parsed result is
                // kept.
                var iteminfo = (from e in Repository.t_bd_item_info where e.item_no == freshItemNo select e).FirstOrDefault();
                // A stored item whose item_subno differs from barcode positions 11-12 rejects the
                // parse. On the quantity path itemSubNo stays null, so only a stored null
                // item_subno passes.
                if (iteminfo != null && iteminfo.item_subno != itemSubNo)
                {
                    strFreshItem = "";
                    bFreshItem = false;
                    bFreshWgt = false;
                    decFreshAmt = 0;
                    decFreshQty = 0;
                    return;
                }


                if (bFreshItem && bFreshWgt && decFreshQty > 0)
                {
                    // Scaling runs only for weighted results and only after the lookup, so the
                    // amount path never scales quantity.
                    decFreshQty = decFreshQty * decWgtPercent;
                }
            }
            catch (Exception)
            {
                // Only the five outputs are reset; iFreshLen and the scale factors keep their
                // values, which FreshItemParse discards.
                strFreshItem = "";
                bFreshItem = false;
                bFreshWgt = false;
                decFreshAmt = 0;
                decFreshQty = 0;
            }
        }

        /// <summary>
        /// An itemNo that is null, empty or only spaces leaves the base query unfiltered. Otherwise
        /// the trimmed text is matched against item_no, item_subno, item_supcust, item_rem,
        /// item_barcode and item_name.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            IQueryable<InnerItemInfo> items = GetAllQueryableItems(stockNo, curOperId);
            string queryText = !string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim()) ? itemNo.Trim() : "";
            if (!string.IsNullOrEmpty(queryText) && !string.IsNullOrWhiteSpace(queryText.Trim()))
            {
                if (exactMatch)
                {
                    // Exact mode compares trimmed column values, so stored values with padding
                    // still match.
                    items = items.Where(i => (i.item_no.Trim() == queryText) ||

                                (i.item_subno != null && i.item_subno.Trim() == queryText)
                                || (i.item_supcust != null && i.item_supcust.Trim() == queryText)
                                || (i.item_rem != null && i.item_rem.Trim() == queryText)

                                || (i.item_barcode != null && i.item_barcode.Trim() == queryText)
                                || (i.item_name.Trim() == queryText)
                                );
                }
                else
                {
                    // Fuzzy mode tests substring containment on untrimmed columns and skips
                    // optional columns that are null or blank.
                    items = items.Where(i => (i.item_no.Contains(queryText)) ||

                                (i.item_subno != null && i.item_subno.Trim() != "" && i.item_subno.Contains(queryText))
                                || (i.item_supcust != null && i.item_supcust.Trim() != "" && i.item_supcust.Contains(queryText))
                                || (i.item_rem != null && i.item_rem.Trim() != "" && i.item_rem.Contains(queryText))

                                || (i.item_barcode != null && i.item_barcode.Trim() != "" && i.item_barcode.Contains(queryText))
                                || (i.item_name.Trim() != "" && i.item_name.Contains(queryText))
                                );
                }
            }
            // The query is returned unexecuted, so callers can add filters before it runs.
            return items;
        }

        public void SaveSpeSaleFlow(List<SpcPriceSaleFlowDTO> sales)
        {
            // Each DTO maps to exactly one row, with saleDate becoming sale_date; no other fields
            // are set here.
            List<t_rm_vip_speprice_saleflow> spsales = sales.Select(d =>
                new t_rm_vip_speprice_saleflow
                {
                    sheet_no = d.sheet_no,
                    card_id = d.card_id,
                    item_no = d.item_no,
                    sale_date = d.saleDate,
                    flow_no = d.flow_no,
                    qty = d.qty
                }).ToList();
            // All rows are added before a single Save call covers the batch. A null sales list
            // throws in Select before anything is added.
            Repository.Add(spsales);
            Repository.Save();
        }
    }
}
