/*
 * Builds and recalculates purchase-order detail rows for a partial service class.
 * Convert2TDetailDTO turns an inner item record into a new detail row: it looks up the supplier,
 * brand and class names and starts all quantities and amounts at zero. The Refresh overrides
 * recompute the derived figures large_qty, sub_amt, sale_total and tax_amt from quantity, spec,
 * price and tax; the import overload first adds values from a data row. Both GetDetails overloads
 * check the paging arguments, fetch the inner details for a sheet and convert them with
 * GetDetailDTO for a branch, and the sorting overload then reorders the result.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService


    {
        protected override ZODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Finds the supplier whose number equals item.main_supcust; the query runs only when
            // Any and ToList below are called.
            IQueryable<ZODetailDTO> asp = (from c in Repository.t_bd_supcust_info
                                  where c.supcust_no == item.main_supcust
                                  select new ZODetailDTO()
                                  {
                                      sup_name = c.sup_name,
                                      supcust_no = c.supcust_no
                                  });

            ZODetailDTO spDTO = new ZODetailDTO();
            if (asp != null && asp.Any())
            {
                List<ZODetailDTO> l = asp.ToList();
                if(l!=null && l.Count > 0)
                {
                    // The first matching supplier row wins; the query sets no order.
                    spDTO = l[0];
                }
            }
            

            ZODetailDTO newDTO = new ZODetailDTO();
            newDTO.item_no = item.item_no;
            newDTO.item_name = item.item_name;
            // FirstOrDefault yields null when no brand or class row matches, so the name is left
            // empty rather than causing a failure.
            newDTO.item_brandname = Repository.t_bd_item_brand.Where(p => p.item_brand == item.item_brand).Select(p => p.item_brandname).FirstOrDefault();
            newDTO.item_clsname = Repository.t_bd_item_cls.Where(p => p.item_clsno == item.item_clsno).Select(p => p.item_clsname).FirstOrDefault();
            newDTO.item_subno = item.item_subno;
            newDTO.item_supcust = item.item_supcust;
            newDTO.item_rem = item.item_rem;
            newDTO.item_size = item.item_size;
            newDTO.spec = item.purchase_spec;
            newDTO.tax = item.purchase_tax;
            newDTO.unit_no = item.unit_no;
            newDTO.item_price = item.item_price;
            newDTO.pro_code1 = item.pro_code1;
            newDTO.pro_code2 = item.pro_code2;
            newDTO.pro_code3 = item.pro_code3;
            newDTO.pro_code4 = item.pro_code4;
            newDTO.pro_code5 = item.pro_code5;
            newDTO.pro_code6 = item.pro_code6;
            newDTO.stock_type = item.stock_type;
            newDTO.pro_code7 = item.pro_code7;
            newDTO.pro_code8 = item.pro_code8;
            newDTO.pro_code9 = item.pro_code9;
            // A new row starts with zero quantities and zero amounts; the Refresh methods fill
            // them in once quantities are known.
            newDTO.large_qty = 0;
            newDTO.real_qty = 0;
            newDTO.send_qty = 0;
            newDTO.sale_price = item.sale_price;
            newDTO.price = item.price;
            // The cost price comes from the item's average cost, not from its purchase price.
            newDTO.cost_price = item.avg_cost;
            newDTO.sub_amt = 0;
            newDTO.sale_total = 0;
            newDTO.sale_amt = 0;
            newDTO.in_amt = 0;
            newDTO.tax_amt = 0;
            newDTO.memo = "";
            newDTO.place_no = item.place_no;
            newDTO.place_name = item.place_name;
            // The looked-up supplier takes priority, and the item's supplier fields are used only
            // when that lookup returned null.
            newDTO.supcust_no = spDTO.supcust_no ?? item.supcust_no;
            newDTO.sup_name = spDTO.sup_name ?? item.sup_name;
            newDTO.combine_sta = item.combine_sta;
            newDTO.package_ratio = item.package_ratio;

            return newDTO;
        }

        protected override void RefreshScanDetailDTO(ZODetailDTO d)
        {
            // large_qty is the quantity in packs, with a missing spec treated as 1; e.g. real_qty
            // 24 and spec 12 give 2.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            // sub_amt = price × real_qty, while sale_total also counts send_qty; e.g. sale_price
            // 5, real_qty 10, send_qty 2 give 60.
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            // tax_amt is the tax contained in a tax-inclusive sub_amt; e.g. sub_amt 113 at tax
            // 0.13 gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (d.tax.GetValueOrDefault() + 1);
        }

        protected override void RefreshItemDTO(ZOItemDTO d)
        {
            // Uses the same formulas as the detail row, applied to an item row.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (d.tax.GetValueOrDefault() + 1);
        }

        protected override void RefreshImportDetailDTO(ZODetailDTO d)
        {
            // Uses the same formulas as the scan refresh, for rows that are imported without
            // column data.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (d.tax.GetValueOrDefault() + 1);
        }

        protected override void RefreshImportDetailDTO(ZODetailDTO d, List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            // Each column map pairs a source column in the data row with a destination field name,
            // and only three destinations are handled.
            foreach (ImportColumnMap icm in columnMaps)
            {
                
                switch (icm.dest)
                {
                    case "send_qty":
                        // The quantities are added to the current values, so duplicate maps or
                        // repeated imports into the same row add up instead of overwriting.
                        d.send_qty = d.send_qty.TryDec() + importData[icm.source].TryDec();
                        break;
                    case "real_qty":
                        d.real_qty = d.real_qty.TryDec() + importData[icm.source].TryDec();
                        break;
                    case "price":
                        //进货金额=进货数量*进价
                        d.price = importData[icm.source].TryDec();
                        break;
                    // Any other destination name is ignored.
                    default:
                        break;
                }
            }
            // The derived figures are recomputed after the import so that they reflect the new
            // quantities and price.
            d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (d.tax.GetValueOrDefault() + 1);
        }

        //获取指定订单下的明细数据
        public List<ZODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // The paging arguments may be null and are passed on unchanged; only negative indexes
            // and sizes of zero or less are rejected.
            if (String.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Message.ArgOutOfRange, ">0"));

            List<ZODetailDTO> list = new List<ZODetailDTO>();

            // total is set by GetInnerDetails, so it comes from the inner query and not from the
            // converted list.
            var pays = this.GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var details = GetDetailDTO(pays, branchNo);
            // A null or empty conversion result still returns an empty list, never null.
            if (details != null && details.Any())
            {
                list.AddRange(details);
            }

            return (list);
        }

        public List<ZODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (String.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", String.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", String.Format(Message.ArgOutOfRange, ">0"));

            List<ZODetailDTO> list = new List<ZODetailDTO>();

            var pays = this.GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            var details = GetDetailDTO(pays, branchNo);
            if (details != null && details.Any())
            {
                list.AddRange(details);
            }

            // OrderByDetailDTOList is curried: it returns a function that takes the sort key,
            // which returns one that takes the direction.
            list = this.OrderByDetailDTOList(list)(sort)(asc);

            return (list);
        }
    }
}
