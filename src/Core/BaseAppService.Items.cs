using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Core
{
    public abstract partial class BaseAppService
    {
        /// <summary>
        /// The items the operator may pick for the branch stockNo, one row per barcode of an item
        /// (an item without barcode gives one row), deferred so that callers add their filters.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetAllQueryableItems(string stockNo, string curOperId)
        {
            return QueryItems(stockNo, curOperId, true, false);
        }

        /// <summary>GetAllQueryableItems for matching scanned barcodes: the same rows, one per barcode.</summary>
        protected virtual IQueryable<InnerItemInfo> GetAllQueryableItemsByBarcode(string stockNo, string curOperId)
        {
            return QueryItems(stockNo, curOperId, true, false);
        }

        /// <summary>GetAllQueryableItems with the item's place at the branch (place_no, place_name).</summary>
        protected virtual IQueryable<InnerItemInfo> GetAllQueryableItemsWithPlaces(string stockNo, string curOperId)
        {
            return QueryItems(stockNo, curOperId, true, true);
        }

        /// <summary>
        /// The items for an import: one row per item, without barcode (the import matches barcodes
        /// against t_bd_item_barcode itself).
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetAllQueryableItemsForImport(string stockNo, string curOperId)
        {
            return QueryItems(stockNo, curOperId, false, false);
        }

        /// <summary>
        /// The item master limited by the operator's item data rights when they are in force
        /// (price_data_grant): nothing without a right, everything with an unlimited one, else the
        /// items whose class, or brand, starts with a granted code (one or two characters; a whole
        /// brand with brand_one_level_6bit "1").
        /// </summary>
        protected IQueryable<t_bd_item_info> GetGrantedItems(string curOperId)
        {
            IQueryable<t_bd_item_info> items = Repository.t_bd_item_info;
            if (curOperId == AdminOperId || !UsePriceDataAuthorization()) return items;

            List<DataRight> rights = _grantSrv.GetDataRights(curOperId);
            if (rights == null || rights.Count == 0) return items.Where(i => false);
            if (rights.Any(r => r.dataRightType == DataRightType.All)) return items;

            bool wholeBrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true) == "1";
            foreach (DataRight right in rights.Where(r => r.typeList != null && r.typeList.Count > 0))
            {
                List<string> codes = right.typeList;
                if (right.dataRightType == DataRightType.Brand)
                {
                    items = wholeBrand
                        ? items.Where(i => codes.Contains(i.item_brand))
                        : items.Where(i => codes.Contains(i.item_brand.Substring(0, 1)) || codes.Contains(i.item_brand.Substring(0, 2)));
                }
                else if (right.dataRightType == DataRightType.Class)
                {
                    items = items.Where(i => codes.Contains(i.item_clsno.Substring(0, 1)) || codes.Contains(i.item_clsno.Substring(0, 2)));
                }
            }
            return items;
        }

        /// <summary>
        /// The item rows for the branch: prices from the branch price of the branch's store (its
        /// first four characters) where there is one, else the item's (a wholesale customer branch,
        /// trade_type "8", has no item price); the stock and average cost of the branch itself.
        /// </summary>
        private IQueryable<InnerItemInfo> QueryItems(string stockNo, string curOperId, bool withBarcodes, bool withPlaces)
        {
            stockNo = stockNo ?? string.Empty;
            // A count sheet asks for "branch|stock-take": the branch's items with the stock the
            // stock-take began with (cr_stock_qty, t_im_check_bak).
            string checkNo = null;
            int bar = stockNo.IndexOf('|');
            if (bar >= 0)
            {
                checkNo = stockNo.Substring(bar + 1);
                stockNo = stockNo.Substring(0, bar);
            }
            string store = stockNo.Length > 4 ? stockNo.Substring(0, 4) : stockNo;
            bool noItemPrice = Repository.t_bd_branch_info.Any(b => b.branch_no == stockNo && b.trade_type == "8");
            EvmetorRepository db = Repository;

            var rows = from i in GetGrantedItems(curOperId)
                       join p0 in db.t_pc_branch_price.Where(x => x.branch_no == store) on i.item_no equals p0.item_no into ps
                       from p in ps.DefaultIfEmpty()
                       join s0 in db.t_im_branch_stock.Where(x => x.branch_no == stockNo) on i.item_no equals s0.item_no into ss
                       from s in ss.DefaultIfEmpty()
                       join br0 in db.t_bd_item_brand on i.item_brand equals br0.item_brand into brs
                       from br in brs.DefaultIfEmpty()
                       join cls0 in db.t_bd_item_cls on i.item_clsno equals cls0.item_clsno into clss
                       from cls in clss.DefaultIfEmpty()
                       select new
                       {
                           i, p, s, br, cls,
                           barcode = (string)null, place_no = (string)null, place_name = (string)null
                       };

            if (withBarcodes)
            {
                rows = from r in rows
                       join b0 in db.t_bd_item_barcode on r.i.item_no equals b0.item_no into bs
                       from b in bs.DefaultIfEmpty()
                       select new
                       {
                           r.i, r.p, r.s, r.br, r.cls, barcode = b.item_barcode, r.place_no, r.place_name
                       };
            }
            if (withPlaces)
            {
                // One place per item at the branch: the first by place status, then place number.
                rows = from r in rows
                       let place = (from a in db.t_im_stock_target
                                    where a.item_no == r.i.item_no && a.branch_no == stockNo
                                    join pl in db.t_bd_item_place on a.place_no equals pl.place_no
                                    orderby pl.status, a.place_no
                                    select pl).FirstOrDefault()
                       select new
                       {
                           r.i, r.p, r.s, r.br, r.cls, r.barcode, place_no = place.place_no, place_name = place.place_name
                       };
            }

            return from r in rows
                   select new InnerItemInfo
                   {
                       item_no = r.i.item_no,
                       item_name = r.i.item_name,
                       item_subno = r.i.item_subno,
                       item_size = r.i.item_size,
                       unit_no = r.i.unit_no,
                       item_rem = r.i.item_rem,
                       item_supcust = r.i.item_supcust,
                       item_clsno = r.i.item_clsno,
                       item_brand = r.i.item_brand,
                       item_brandname = r.br.item_brandname,
                       item_clsname = r.cls.item_clsname,
                       package_ratio = r.i.package_ratio,
                       supcust_no = r.p.supcust_no ?? r.i.main_supcust,
                       main_supcust = r.i.main_supcust,
                       item_stock = r.i.item_stock,
                       combine_sta = r.i.combine_sta,
                       sale_flag = r.p.sale_flag ?? r.i.sale_flag,
                       status = r.i.status,
                       stock_type = r.i.stock_type,
                       product_area = r.i.product_area,
                       try_flag = r.i.try_flag,
                       item_sup_flag = r.i.item_sup_flag,
                       day_clean = r.i.day_clean,
                       box_conn_qty = r.i.box_conn_qty,
                       valid_days = r.i.valid_days,
                       item_price = r.i.price,
                       purchase_spec = r.i.purchase_spec,
                       purchase_tax = r.i.purchase_tax,
                       branch_no = stockNo,
                       branch_price = r.i.branch_price,
                       price = r.p.price ?? (noItemPrice ? 0 : r.i.price),
                       sale_price = r.p.sale_price ?? (noItemPrice ? 0 : r.i.sale_price),
                       base_price = r.p.base_price ?? (noItemPrice ? 0 : r.i.base_price),
                       vip_price = r.p.vip_price ?? r.i.vip_price,
                       scheme_price = r.p.scheme_price ?? r.i.scheme_price,
                       vip_price2 = r.p.vip_price2 ?? r.i.vip_price2,
                       vip_price3 = r.p.vip_price3 ?? r.i.vip_price3,
                       vip_price4 = r.p.vip_price4 ?? r.i.vip_price4,
                       vip_price5 = r.p.vip_price5 ?? r.i.vip_price5,
                       base_price1 = r.p.base_price1 ?? r.i.base_price1,
                       base_price2 = r.p.base_price2 ?? r.i.base_price2,
                       base_price3 = r.p.base_price3 ?? r.i.base_price3,
                       base_price4 = r.p.base_price4 ?? r.i.base_price4,
                       base_price5 = r.p.base_price5 ?? r.i.base_price5,
                       base_price6 = r.p.base_price6 ?? r.i.base_price6,
                       base_price7 = r.p.base_price7 ?? r.i.base_price7,
                       base_price8 = r.p.base_price8 ?? r.i.base_price8,
                       shipment_spec = r.i.shipment_spec,
                       sale_tax = r.i.sale_tax,
                       not_sale_days = r.i.not_sale_days,
                       build_date = r.i.build_date,
                       pro_code1 = r.i.pro_code1,
                       pro_code2 = r.i.pro_code2,
                       pro_code3 = r.i.pro_code3,
                       pro_code4 = r.i.pro_code4,
                       pro_code5 = r.i.pro_code5,
                       pro_code6 = r.i.pro_code6,
                       pro_code7 = r.i.pro_code7,
                       pro_code8 = r.i.pro_code8,
                       pro_code9 = r.i.pro_code9,
                       stock_qty = r.s.stock_qty ?? 0,
                       avg_cost = r.s.avg_cost,
                       item_barcode = r.barcode,
                       place_no = r.place_no,
                       place_name = r.place_name,
                       cr_stock_qty = db.Set<t_im_check_bak>().Where(k => checkNo != null && k.sheet_no == checkNo && k.branch_no == stockNo && k.item_no == r.i.item_no).Sum(k => k.stock_qty)
                   };
        }
    }
}
