using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Entity.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public partial class DMAppService : EVMETOR.ESHOP5.Application.Core.BaseBusinessAppService<EVMETOR.ESHOP5.Application.Prc.DMMasterDTO, EVMETOR.ESHOP5.Application.Prc.DMDetailDTO, EVMETOR.ESHOP5.Application.Prc.DMOrderDTO, EVMETOR.ESHOP5.Application.Prc.DMItemDTO, EVMETOR.ESHOP5.Entity.t_dm_sheet_master, EVMETOR.ESHOP5.Entity.t_dm_sheet_detail>
    {
        /// <summary>
        /// Returns the number of usable items, or 0 with msg set. A null list is treated like an
        /// empty one.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            var itemsTemp = items ?? new List<InnerItemInfo>();
            if (itemsTemp.Count == 0) { msg = string.Format("商品【{0}】不存在或无效！", itemNo); return 0; }
            // Only a single match gets a specific reason. Status is checked before sale_flag, so
            // an item that is both not purchasable and withdrawn reports "not purchasable".
            if (itemsTemp.Count == 1)
            {
                var validItem = itemsTemp.First();
                if (validItem.status != "1") { msg = string.Format("商品【{0}】不允许采购！", itemNo); return 0; }
                if (validItem.sale_flag == "3") { msg = string.Format("商品【{0}】已停购！", itemNo); return 0; }
                if (validItem.sale_flag == "2") { msg = string.Format("商品【{0}】已淘汰！", itemNo); return 0; }
            }
            // With several matches, only sale_flag 2 and 3 are dropped and status is not checked.
            // A single match that passed the checks above also survives this filter.
            validItems = itemsTemp.Where(e => e.sale_flag != "2" && e.sale_flag != "3").ToList();
            if (validItems.Count == 0) { msg = "没有符合条件的商品！"; return 0; };

            return validItems.Count;
        }

        #region private methods
        /// <summary>
        /// The list is always empty, so imports are not narrowed by any query parameter.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams) 
        {
            List<Expression<Func<InnerItemInfo, bool>>> where = new List<Expression<Func<InnerItemInfo, bool>>>();
            return where;
        }

        #endregion

        protected override void RefreshScanDetailDTO(DMDetailDTO d) { }

        protected override void RefreshItemDTO(DMItemDTO d) { }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams) 
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void RefreshImportDetailDTO(DMDetailDTO detDTO) { }

        protected override void RefreshImportDetailDTO(DMDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Map entries with an unlisted dest are ignored. If two entries share a dest, the
            // later one wins.
            foreach (var columnMap in columnMaps)
            {
                switch (columnMap.dest)
                {
                    case "spec_saleprice":
                        detDTO.spec_saleprice = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "limit_qty":
                        detDTO.limit_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "rate_flag":
                        detDTO.rate_flag = SIConverter.TryStr(importData[columnMap.source]);
                        break;
                    case "sup_rate":
                        detDTO.sup_rate = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "pre_saleqty":
                        detDTO.pre_saleqty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    default: break;
                }
            }
        }

        public override List<DMDetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            // The inner join drops sheet lines whose item_no has no row in t_bd_item_info. The
            // stored sheet_no is compared against the trimmed argument.
            return Repository.t_dm_sheet_detail.Join(Repository.t_bd_item_info, p => p.item_no, i => i.item_no, (p, i) => new { p, i }).Where(abs => abs.p.sheet_no == sheetNo.Trim()).Select(abs => new DMDetailDTO
            {
                sheet_no = abs.p.sheet_no,
                item_no = abs.p.item_no,
                item_subno = abs.i.item_subno,
                item_name = abs.i.item_name,
                unit_no = abs.i.unit_no,
                item_size = abs.i.item_size,
                spec = abs.i.purchase_spec ?? 0,
                old_price = abs.p.old_saleprice,
                spec_saleprice = abs.p.spec_saleprice,
                limit_qty = abs.p.limit_qty,
                rate_flag = abs.p.rate_flag,
                sup_rate = abs.p.sup_rate,
                pre_saleqty = abs.p.pre_saleqty
            }).ToList();
        }
    }
}
