using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stock-take sheet service that builds item and count-line records from catalogue items and
    /// merges imported spreadsheet rows into a count line.
    /// </summary>
    public class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        protected List<YPItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection stays on the IQueryable, so it runs as part of the query; ToList
            // executes it once.
            var ddtos = items.Select(item => new YPItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                price = item.price,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty ?? 0,
                stock_type = item.stock_type,
                build_date = item.build_date
            });

            return ddtos.ToList();
        }

        protected YPItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            YPItemDTO ddto = new YPItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                stock_qty = item.stock_qty
            };

            return ddto;
        }

        /// <summary>
        /// New count lines start with every quantity and both differences at zero.
        /// </summary>
        protected List<YPDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var ddtos = items.Select(item => new YPDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_subno = item.item_subno,
                item_size = item.item_size,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                c_qty = 0,
                f_qty = 0,
                m_qty = 0,
                cf_diversity = 0,
                m_diversity = 0
            });
            var result = ddtos.ToList();
            return result;
        }

        protected YPDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            YPDetailDTO ddto = new YPDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_rem = item.item_rem,
                item_size = item.item_size,
                unit_no = item.unit_no,                
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                c_qty = 0,
                f_qty = 0,
                m_qty = 0,
                cf_diversity = 0,
                m_diversity = 0
            };

            return ddto;
        }

        protected void RefreshScanDetailDTO(YPDetailDTO d)
        {
        }

        protected void RefreshImportDetailDTO(YPDetailDTO d)
        {
            d.cf_diversity = d.c_qty.GetValueOrDefault(0) - d.f_qty.GetValueOrDefault(0);
            d.m_diversity = d.f_qty.GetValueOrDefault(0) - d.m_qty.GetValueOrDefault(0);
        }

        protected void RefreshImportDetailDTO(YPDetailDTO d, List<ImportColumnMap> columnMaps, List<System.Data.DataRow> importData)
        {
            var isShowSys = IsShowSysSetFunc("cr_sheet_realqty");
            // Maps whose dest is not one of the four handled names are skipped.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "c_qty":
                        // Adds the sum of this column over all imported rows to the line's
                        // existing value, so importing the same rows twice counts them twice.
                        d.c_qty = d.c_qty.TryDec() + importData.Sum(r => r[map.source].TryDec());
                        // Unless the cr_sheet_realqty setting is on, a negative counted total is
                        // clamped to 0.
                        if (!isShowSys)
                            d.c_qty = d.c_qty < 0 && d.c_qty.HasValue ? 0 : d.c_qty;
                        break;
                    case "f_qty":
                        d.f_qty = d.f_qty.TryDec() + importData.Sum(r => r[map.source].TryDec());
                        break;
                    case "m_qty":
                        d.m_qty = d.m_qty.TryDec() + importData.Sum(r => r[map.source].TryDec());
                        break;
                    case "item_barcode":
                        // The barcode is taken from the first imported row only for stock_type
                        // "P"; other types get an empty string. First() throws if importData is
                        // empty.
                        d.item_barcode = d.stock_type == "P" ? importData.First()[map.source].TryStr().Trim() : "";
                        break;
                }
            }

            // Null quantities count as 0. With c=10, f=7, m=4: cf_diversity=3 and m_diversity=3.
            d.cf_diversity = d.c_qty.GetValueOrDefault(0) - d.f_qty.GetValueOrDefault(0);
            d.m_diversity = d.f_qty.GetValueOrDefault(0) - d.m_qty.GetValueOrDefault(0);
        }
    }
}
