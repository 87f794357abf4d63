/*
 * Looks up goods for a stock location by item number. GetItems first replaces a fresh-goods
 * barcode with its parsed item code, then turns the number into a SQL LIKE pattern. It runs the
 * statement built by GetItemsByBaseWhereSQL with the @branchno and @itemno parameters and passes a
 * single hit to GetItemsEx to build the full item record. The return value reports the outcome: 0
 * with msg set, the number of rows when several match, or 1 with itemDTO filled.
 * Convert2ItemDTO_New copies one item row into a new DTO.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;
using System.Data.Entity;
using Newtonsoft.Json.Linq;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Data;
using Newtonsoft.Json.Converters;
using EVMETOR.ESHOP5.AutoMapper;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
namespace EVMETOR.ESHOP5.Application.Lantelin {
    public partial class LliaoBackAppService  {
        /// <summary>
        /// itemDTO is null unless 1 is returned, and msg is written only on the paths that return
        /// 0.
        /// </summary>
        public override int GetItems(
            string stockNo,
            Dictionary<string, object> queryParams,
            string curOperId,
            string curBranchNo,
            out   LliaoBackItemDTO itemDTO,
            ref   string msg) {
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            string searchItemNo = itemNo;
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            string requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";
            itemDTO = null;
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            // The fresh-goods barcode prefix comes from the pos_plu_freshno system setting, with
            // "22" as the fallback.
            string freshPrefix = this.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string freshItem = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            Decimal decFreshAmt = new Decimal(0);
            Decimal decFreshQty = new Decimal(0);
            // Only numbers that begin with the prefix are parsed. The search switches to the
            // parsed code only when FreshItemParse marks the number as a fresh item, but the
            // weight flag, amount and quantity it returns are always passed on to GetItemsEx.
            if (!string.IsNullOrEmpty(freshPrefix) && searchItemNo.StartsWith(freshPrefix)) {
                this.FreshItemParse(freshPrefix, searchItemNo.Trim(), ref freshItem, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty);
                if (bFreshItem)
                    searchItemNo = freshItem;
            }
            // A 13-character number with no Chinese characters is kept as typed and searched
            // whole. Other input gets LIKE wildcards unless isItemExactMatch is set.
            if (!string.IsNullOrEmpty(searchItemNo) && !SIConverter.IsHasChinese(searchItemNo) && searchItemNo.Trim().Length == 13)
            {

            }
            else
            {
                if (!isItemExactMatch) {
                    // For example, "1234567890" (10 characters) becomes "1234567890%", a prefix
                    // search. "abc" becomes "%abc%", and an empty number becomes "%%", which
                    // matches any item.
                    if (!string.IsNullOrEmpty(searchItemNo) && searchItemNo.Trim().Length >= 10 && !SIConverter.IsHasChinese(searchItemNo))
                        searchItemNo += "%"; else { searchItemNo = "%" + searchItemNo + "%"; }
                }              
            }

            List<SqlParameter> sqlParameterList = new List<SqlParameter>()
              {
                new SqlParameter("@branchno",  stockNo),
                new SqlParameter("@itemno",  searchItemNo)
              };
            string metaSqlCommand = this.GetItemsByBaseWhereSQL(stockNo, queryParams, curOperId, curBranchNo);
            List<LliaoBackItemDTO> list = Repository.Database.SqlQuery<LliaoBackItemDTO>(metaSqlCommand, sqlParameterList.ToArray()).ToList<LliaoBackItemDTO>();
            switch (list.Count) {
                case 0:
                    msg = "该商品【" + itemNo + "】不存在或者无效！";
                    return 0;
                case 1:
                    if (!string.IsNullOrEmpty(filterItemNoType)) {
                        string combineSta = list[0].combine_sta;
                        // This filter keeps the single row only when its combine_sta is "0". A row
                        // with "1" or any other value is dropped, and the message below names the
                        // row's type through GetItemNoTypeDesc.
                        list = list.Where(s => !(combineSta == "1") && s.combine_sta == "0").ToList<LliaoBackItemDTO>();
                        if (list.Count == 0) {
                            string itemNoTypeDesc = this.GetItemNoTypeDesc(combineSta);
                            msg = string.Format("该商品【{0}】属于【{1}】,不允许{1}发生业务！", itemNo, itemNoTypeDesc);
                            return 0;
                        }
                    } break;
                default:
                    // Several matches are not resolved here: the row count is returned and itemDTO
                    // stays null.
                    if (list.Count > 1)
                        return list.Count;
                    break;
            }
            LliaoBackItemDTO firstItem = list.First<LliaoBackItemDTO>();
            // The discount text and the parsed fresh-item values are passed on together with the
            // matched row.
            itemDTO = this.GetItemsEx(stockNo, queryParams, curOperId, curBranchNo, firstItem, discount, bFreshItem, bFreshWgt, decFreshAmt, decFreshQty);
            return 1;
        }


        /// <summary>
        /// Most fields are copied under the same name, but spec, tax and cost_price are filled from
        /// purchase_spec, purchase_tax and avg_cost, so the result carries the purchase values.
        /// </summary>
        private LliaoBackItemDTO Convert2ItemDTO_New(LliaoBackItemDTO item) {
            LliaoBackItemDTO result = new LliaoBackItemDTO() {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                valid_price = item.valid_price,
                cost_price = item.avg_cost,
                combine_sta = item.combine_sta,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                box_conn_qty = item.box_conn_qty
            };



            return result;
        }
    }
}
