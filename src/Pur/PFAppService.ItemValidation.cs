/*
 * Checks which catalogue items may be bought on a purchase document: status "1" is required, and
 * sale_flag values "2" and "3" are refused. GetValidQueryableItems and CreateBaseWhereExpr express
 * the same sale_flag rule as query filters. ValidateItems applies it to an already loaded list and
 * explains a rejection in msg.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PFAppService
    {

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            //停购和淘汰的商品不允许采购
            return items.Where(e => e.status == "1")
                .Where(e => e.sale_flag != "2" && e.sale_flag != "3");
        }

        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo,out List<InnerItemInfo> validItems, ref string msg)
        {
            // The out list is assigned first so that every early return leaves it empty rather
            // than unset.
            validItems = new List<InnerItemInfo>();

            List<InnerItemInfo> itemLst = items ?? new List<InnerItemInfo>();
            if (itemLst.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // Only an exact single match gets a specific reason; with several matches, only the
            // sale_flag filter below applies.
            if (itemLst.Count == 1)
            {
                DistinctInnerItemInfo item = itemLst.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                else if (item.sale_flag == "3")
                {
                    msg = string.Format("商品【{0}】已停购！", itemNo);
                    return 0;
                }
                else if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰！", itemNo);
                    return 0;
                }
            }

            // For example, three matches with sale_flag "1", "2" and "3" leave one valid item, so
            // the method returns 1.
            validItems = itemLst.Where(e => e.sale_flag != "2" && e.sale_flag != "3").ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Each expression is meant to be combined with the others as AND conditions on an item
        /// query.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> conditionList = new List<Expression<Func<InnerItemInfo, bool>>>();
            //停购和淘汰的商品不允许采购
            conditionList.Add(t => t.sale_flag != "2" && t.sale_flag != "3");

            //不允许跨供应商
            if (this._poSetSrv.UseMainSupply())
            {
                // The supplier filter is added only when the main-supply setting is on and
                // supplyNo is present and non-empty; otherwise items from any supplier pass.
                if (dicQueryParams.ContainsKey("supplyNo") && !string.IsNullOrEmpty(SIConverter.TryStr(dicQueryParams["supplyNo"])))
                {
                    string supplyNo = Convert.ToString(dicQueryParams["supplyNo"]);
                    conditionList.Add(t => t.main_supcust.Equals(supplyNo));
                }
            }
            return conditionList;
        }





        protected override void RefreshImportDetailDTO(PFDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap columnMap in columnMaps)
            {
                // Columns with any other dest are ignored. If two maps share a dest, the later one
                // wins.
                switch (columnMap.dest)
                {
                    case "new_price":              //采购单价
                        detDTO.new_price = importData[columnMap.source].TryDec();                        
                        break;
                    case "spec_saleprice":               //特价
                        detDTO.spec_saleprice = importData[columnMap.source].TryDec();
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
