using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core.BusinessParterService;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core.Consts;
using EVMETOR.ESHOP5.Application.Core.ExportImport;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoOutAppService : BaseBusinessAppService<LliaoOutMasterDTO, LliaoOutDetailDTO, LliaoOutOrderDTO, LliaoOutItemDTO, t_ms_sheet_master, t_ms_sheet_detail>
    {

        /// <summary>
        /// Returns 1 with detailDTO filled, or 0 with msg set and detailDTO left null.
        /// </summary>
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out LliaoOutDetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;
            #region 得到保鲜码信息
            string freshno = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);//默认值设置为22
            string pluno = "";
            bool hasFreshPluNo = false, bFreshWgt = false;
            decimal decFreshAmt = 0, dcWgt = 0;
            // A weighed fresh label starts with the configured prefix ("22" unless set otherwise).
            // The parsed PLU replaces the scanned code, so the lookup and any later error message
            // use the PLU, not the label.
            if (!string.IsNullOrEmpty(freshno) && itemNo.StartsWith(freshno)) {
                FreshItemParse(freshno, itemNo.Trim(), ref pluno, ref hasFreshPluNo, ref bFreshWgt, ref decFreshAmt, ref dcWgt);
                if (hasFreshPluNo) {
                    itemNo = pluno;
                }
            }
            #endregion

            List<string> listItemNo = new List<string> { itemNo };
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            string discount = dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "";
            var filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";

            IQueryable<InnerItemInfo> queryableItems;

            // When a requirePlace value is passed, items are looked up together with their places.
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryableItems = GetInQueryableItems(stockNo, curOperId, listItemNo);
            }
            else
            {
                queryableItems = GetInQueryableItemsWithPlaces(stockNo, curOperId, listItemNo);
            }


            // Each extra filter is ANDed on. Nothing hits the database until ToList below.
            var scanWhereExpr = CreateScanWhereExpr(dicQueryParams);
            if (scanWhereExpr != null && scanWhereExpr.Count > 0)
            {
                foreach (Expression<Func<InnerItemInfo, bool>> expr in scanWhereExpr)
                {
                    queryableItems = queryableItems.Where(expr);
                }
            }

            var validItemList = queryableItems.ToList();
            // The combine_sta filter is only checked on a single hit. With several hits,
            // ValidateItems decides.
            if (validItemList.Count() == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // The type is read before filtering, so the message can still name it once the
                    // list is empty.
                    var itemNoType = ((DistinctInnerItemInfo)validItemList[0]).combine_sta;
                    // This is a substring test on the filterItemNoType string. For example, "1,4"
                    // admits combine_sta "1" and "4".
                    validItemList = validItemList.Where(x => filterItemNoType.Contains(x.combine_sta)).ToList();
                    if (validItemList.Count == 0)
                    {
                        string itemNoTypeDescr = GetItemNoTypeDesc(itemNoType);

                        msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDescr + "】,不允许" + itemNoTypeDescr + "发生业务！";
                        return 0;
                    }
                }
            }

            List<InnerItemInfo> itemBarcodeList = null;
            // A result of 0 means msg is already set. On success it fills itemBarcodeList for the
            // pick below.
            var validateResult = ValidateItems(validItemList, itemNo, ref itemBarcodeList, ref msg);
            if (validateResult == 0)
            {
                return 0;
            }

            var firstItem = GetFirstItem(itemNo, itemBarcodeList, null);
            if (firstItem != null)
            {
                CompletePriceInfo((DistinctInnerItemInfo)firstItem, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName((DistinctInnerItemInfo)firstItem);
                // The discount overrides num1 before the DTO is built, so it reaches the detail
                // line.
                if (!string.IsNullOrEmpty(discount))
                {
                    ((DistinctInnerItemInfo)firstItem).num1 = Convert.ToDecimal(discount);
                }

                detailDTO = Convert2TDetailDTO((DistinctInnerItemInfo)firstItem);
                // The scanned count, which may be null, becomes both the real and the large
                // quantity.
                detailDTO.real_qty = count;//相应修改数量
                detailDTO.large_qty = count;//相应修改数量
                // This runs after the count is written, so whatever it writes from the fresh label
                // takes precedence.
                FreshDeatil(detailDTO, hasFreshPluNo, decFreshAmt, bFreshWgt);
                RefreshScanDetailDTO(detailDTO);//UI可以向paramsDict中添加某些参数。例如满足什么条件出来什么样子的界面等等。

                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }
        }
        private LliaoOutItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, LliaoOutItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            //1.商品选择界面得价格->价格方案或默认 t_bd_stoprice
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            //2.商品选择界面得商品条码，货品类别，等->商品信息
            CompleteProCodeName(item);

            itemDTO = Convert2ItemDTO(item);
            if (!string.IsNullOrEmpty(discount))
            {
                item.num1 = Convert.ToDecimal(discount);
            }

            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);//UI可以向paramsDict中添加某些参数。例如满足什么条件出来什么样子的界面等等。

            return itemDTO;
        }
        /// <summary>
        /// 得到查询单
        /// </summary>
        /// <returns></returns>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // This excludes sale_flag '2' and keeps stocked items or combine_sta '1'. It also
            // drops any item that is the component of a combine_sta '4' parent.
            string wheresql = "  and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1')  ";
            //等于4表示是子项，就不能在这里查出来了
            //因为子项=父项的时候，将会再进行查询

            wheresql += "  and NOT exists(SELECT TOP 1 1 from t_bd_item_info i left join t_bd_item_combsplit c on c.comb_item_no = i.item_no WHERE c.item_no = ii.item_no and i.combine_sta = '4'  )    ";
            return wheresql;
        }
        public override List<LliaoOutItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<LliaoOutItemDTO> retItems = new List<LliaoOutItemDTO>();
            total = 0;

            string queryItemSql = string.Empty;
            switch (type)
            {
                case "cls":
                    queryItemSql = GetItemsByClsNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    queryItemSql = GetItemsByBrandNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    queryItemSql = GetItemsBySupplyNoSQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            //为官翻查询增加通配符 关键字#2014-06-11
            string itemNoKeyWord = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;

            //商品名称有数字和"-"命中不了，暂时采取的措施#
            //如果商品名称超过10位，则转为前匹配（针对商品名称有数字，和"-"全匹配不到的情况）
            //官翻查询功能是全匹配的#2014-06-11
            if (!string.IsNullOrEmpty(itemNoKeyWord) && !SIConverter.IsHasChinese(itemNoKeyWord) && itemNoKeyWord.Trim().Length == 13)
            {
                //do nothing
            }
            else
            {
                // Thirteen non-Chinese characters are kept as an exact code. Otherwise, without
                // exact match, 10 or more non-Chinese characters become a prefix match
                // ("6901234567" becomes "6901234567%"), and anything shorter or Chinese becomes a
                // contains match ("milk" becomes "%milk%"). An empty keyword becomes "%%" and
                // matches everything. Length is judged on the trimmed text, but the untrimmed text
                // goes into the pattern.
                if (!isItemExactMatch)
                {
                    if (!string.IsNullOrEmpty(itemNoKeyWord) && itemNoKeyWord.Trim().Length >= 10 && !SIConverter.IsHasChinese(itemNoKeyWord))
                    {
                        itemNoKeyWord += "%";
                    }
                    else
                    {
                        itemNoKeyWord = "%" + itemNoKeyWord + "%";
                    }
                }
            }

            List<LliaoOutItemDTO> items = null;

            var pmB = new SqlParameter("@branchno", stockNo);
            var pmI = new SqlParameter("@itemno", itemNoKeyWord);

            // The keyword is bound as @itemno, never concatenated into the SQL. @branchno carries
            // stockNo.
            items = ((DbContext)Repository).Database.SqlQuery<LliaoOutItemDTO>(queryItemSql, new SqlParameter[] { pmB, pmI }).ToList();
            items = SortList(items, dicQueryParams);

            // combine_sta "8" items are removed after sorting. total counts what is left, the
            // whole list rather than one page.
            items = items.FindAll(x => x.combine_sta != "8");
            items = Convert2ItemDTO_New(items);

            if (items != null && items.Count > 0)
            {
                total = items.Count;
                retItems.AddRange(items);
            }

            return retItems;
        }
    }
}
