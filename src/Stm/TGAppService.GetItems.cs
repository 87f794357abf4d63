/*
 * Looks up one item for a stock branch from a typed code. A code starting with the configured
 * fresh-item prefix is first parsed into its underlying item number. Unless exact match is asked
 * for or the code is 13 characters long, the number becomes a LIKE pattern. It is then bound as
 * @itemno to the query built by GetItemsByBaseWhereSQL. Several matches return only their count,
 * while a single match is checked against an optional item-number type and expanded through
 * GetItemsEx.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class TGAppService
    {
        /// <summary>
        /// Returns 0 with msg set when nothing usable is found, the match count with itemDTO left
        /// null when several rows match, or 1 with itemDTO filled.
        /// </summary>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out TGItemDTO itemDTO, ref string msg)
        {
            string itemno = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            // Keeps the raw input for the messages, because itemno is rewritten below.
            string src = itemno;
            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? queryParams["filterItemNoType"] : "");
            bool startwith_required = Convert.ToString(queryParams.ContainsKey("requirePlace") ? queryParams["requirePlace"] : "") == "2";
            string discount = Convert.ToString(queryParams.ContainsKey("discount") ? queryParams["discount"] : "");
            bool exactmatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;

            itemDTO = null;
            string preFixInputFreshItemNo = base.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);

            string cvtItemno = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0;
            decimal decFreshQty = 0;

            if (!string.IsNullOrEmpty(preFixInputFreshItemNo) && itemno.StartsWith(preFixInputFreshItemNo))
            {
                FreshItemParse(preFixInputFreshItemNo, itemno.Trim(), ref cvtItemno, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                // The number is swapped only when parsing reports a fresh item; otherwise the raw
                // input is searched.
                if (bFreshItem)
                {
                    itemno = cvtItemno;
                }
            }

            // For example, "6901234567890" (13 characters, no Chinese) stays as typed,
            // "1234567890" becomes the prefix pattern "1234567890%", and "abc" becomes "%abc%".
            if (!(!string.IsNullOrEmpty(itemno) && !SIConverter.IsHasChinese(itemno) && itemno.Trim().Length == 13) && !exactmatch)
            {
                if (!string.IsNullOrEmpty(itemno) && itemno.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemno))
                {
                    itemno += "%";
                }
                else
                {
                    itemno = "%" + itemno + "%";
                }
            }

            List<SqlParameter> plist = new List<SqlParameter> {
                new SqlParameter("@branchno", stockNo),
                new SqlParameter("@itemno", itemno)
            };

            string sql = GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);

            List<TGItemDTO> items = Repository.Database.SqlQuery<TGItemDTO>(
                sql,
                plist.ToArray()
            ).ToList();

            // With several rows the caller must choose one, so only the count is returned.
            if (items.Count > 1)
            {
                return items.Count;
            }
            else if (items.Count == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // Keeps the row only if its itemOtherInfo holds an entry with the same item_no
                    // and the requested item_no_type.
                    items = items.Where(a => a.itemOtherInfo != null && a.itemOtherInfo.Any(r => r.item_no == a.item_no && r.item_no_type == filterItemNoType)).ToList();
                    if (items.Count == 0)
                    {
                        string itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + src + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }
            else if (items.Count == 0)
            {
                msg = "该商品【" + src + "】不存在或者无效！";
                return 0;
            }

            TGItemDTO item = items.First();

            // The fresh flags, amount and quantity are still zero or false here when the code was
            // not a fresh-item code.
            itemDTO = GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, item,
                discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);

            return 1;
        }




    }
}
