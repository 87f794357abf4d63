/*
 * Turns a scanned item code into a sheet detail DTO for a stock location. A code that starts with
 * the fresh prefix is first parsed into its real item number and its fresh amount and weight.
 * Items for the stock are then queried, narrowed by scan filters, screened by item type and
 * validated. The first match gets price and pro code/name before conversion. GetScanDetail returns
 * 1 with detailDTO set, or 0 with msg filled; getItemsEx repeats the enrich-and-convert steps for
 * an item DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MKAppService
    {
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out MKDetailDTO detailDTO, ref string msg)
        {
            // Stays null on every path that returns 0.
            detailDTO = null;
            // The fresh prefix comes from system setting pos_plu_freshno, with "22" passed as the
            // default value.
            string fresh_prefix = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            string realItemNo = "";
            //是否生鲜
            bool isFresh = false, isFreshWgt = false;
            decimal freshAmt = 0, freshWgt = 0;
            if (!String.IsNullOrEmpty(fresh_prefix) && (itemNo.StartsWith(fresh_prefix)))
            {
                this.FreshItemParse(fresh_prefix, itemNo.Trim(), out realItemNo, out isFresh, out isFreshWgt, out freshAmt, out freshWgt);
                if (isFresh)
                {
                    // Only a code reported as fresh is replaced; otherwise the scanned code is
                    // kept and used in later messages.
                    itemNo = realItemNo; 
                }
            }

            List<string> inqueryItemNoList = new List<string>() { itemNo };
            // Only the presence of the "requirePlace" entry picks the query below; the "discount"
            // entry read next is later run through Convert.ToDecimal, which throws on non-numeric
            // text.
            string discount = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");
            string itemNoType = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "");
            var filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "");

            //第一步：先从库存中小范围查询
            IQueryable<InnerItemInfo> result;
            if (String.IsNullOrEmpty(discount))
            {
                result = this.GetInQueryableItems(stockNo, curOperId, inqueryItemNoList);
            }
            else
            {
                result = this.GetInQueryableItemsWithPlaces(stockNo, curOperId, inqueryItemNoList);  //指定门店查询
            }
            var whereExprs = CreateScanWhereExpr(dicQueryParams);
            if (whereExprs != null && whereExprs.Count > 0)
            {
                foreach (var whereExpr in whereExprs)
                {
                    // Each expression adds another Where, so all conditions must hold, and they
                    // apply before ToList runs the query.
                    result = result.Where(whereExpr);
                }
            }
             
            List<InnerItemInfo> itemInfos = result.ToList();
            // The type filter applies only when exactly one row matched; for example, filter "2"
            // against a single row of type 2 empties the list and returns 0 with a message.
            if (itemInfos.Count() == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    itemInfos = itemInfos.Where(o => o.item_no_type.ToString() != filterItemNoType).ToList();
                    if (itemInfos.Count == 0)
                    {
                        string itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                        return 0;
                    }
                }
            }

            List<InnerItemInfo> resultItems;
            int resultCode = this.ValidateItems(itemInfos, itemNo, out resultItems, ref msg);
            if (resultCode == 0)
            {
                // Passes ValidateItems' failure through with msg as that method set it.
                return 0;
            }

            var item = this.GetFirstItem(itemNo, resultItems, null);
            if (item != null)
            {
                //part 1:complete price info
                this.CompletePriceInfo(item, stockNo, dicQueryParams, curOperId, curBranchNo);
                //end

                //part 2 :complete procode and proname
                this.CompleteProCodeName(item);
                //end

                if (!String.IsNullOrEmpty(itemNoType))
                {
                    // Assigned after CompletePriceInfo, so this value is what reaches the
                    // conversion.
                    item.num1 = Convert.ToDecimal(itemNoType);
                }

                //part 3 : convert and complete sheet detail dto
                detailDTO = this.Convert2TDetailDTO(item);

                //end

                detailDTO.real_qty = count;

                //设置标识
                FreshDeatil(detailDTO, isFresh, freshAmt, isFreshWgt);
                // The quantity and fresh flags are set before the refresh step runs.
                this.RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }

        }


        private MKItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, MKItemDTO itemDTO,
    string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)

        {
            this.CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            this.CompleteProCodeName(item);

            if (!String.IsNullOrEmpty(discount))
            {

                item.num1 = Convert.ToDecimal(discount);
            }

            // The incoming itemDTO argument is replaced here, so its passed-in value is never
            // read.
            itemDTO = Convert2ItemDTO(item);
            FreshItem(itemDTO, bFreshItem,decFreshAmt,bFreshWgt);
            this.RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // The leading "and" means the fragment is appended to an existing WHERE on alias ii.
            // Rows with sale_flag '2' are excluded, and only rows with item_stock or combine_sta
            // equal to '1' are kept.
            var whereSQL= "  and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1')  " ;

            // Also excludes items listed as c.item_no in t_bd_item_combsplit under a combination
            // item whose combine_sta is '4'. The fragment is the same whatever dicQueryParams
            // holds.
            whereSQL += "  and NOT exists(SELECT TOP 1 1 from t_bd_item_info i left join t_bd_item_combsplit c on c.comb_item_no = i.item_no WHERE c.item_no = ii.item_no and i.combine_sta = '4'  )    ";

            return whereSQL;
        }


    }
}
