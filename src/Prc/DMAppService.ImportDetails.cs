/*
 * Builds DMDetailDTO objects for a sheet's detail lines in two ways. One copies mapped columns of
 * an imported data row into five price and quantity fields. The other reads stored detail rows
 * joined with their item info.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public partial class DMAppService
    {

        #region private methods

        #endregion





        /// <summary>
        /// Each map pairs a data-row column (source) with a DTO field (dest). Fields no map names
        /// keep their current values, and when two maps share a dest, the later one wins.
        /// </summary>
        protected override void RefreshImportDetailDTO(DMDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var columnMap in columnMaps)
            {
                // Matching is exact and case-sensitive, so a dest such as "Limit_Qty" falls to the
                // default branch and is ignored.
                switch (columnMap.dest)
                {
                    case "spec_saleprice":
                        detDTO.spec_saleprice = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "limit_qty":
                        detDTO.limit_qty = SIConverter.TryDec(importData[columnMap.source]);
                        break;
                    case "rate_flag":
                        // rate_flag is the only field read as text; the other four are read as
                        // decimals.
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
            // This is an inner join, so detail rows whose item_no has no item info row are left
            // out. Only the argument is trimmed, not the stored sheet_no.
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
