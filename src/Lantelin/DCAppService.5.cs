using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
  /// <summary>
  /// 盘点服务类
  /// </summary>
  public class DCAppService : BaseSheetAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO, t_im_check_master, t_im_check_detail>
  {

    /// <summary>
    /// 泛查询商品
    /// datasource数据源=虚拟视图商品库存表
    /// </summary>
    /// <param name="stockNo">门店</param>
    /// <param name="curOperId">当前登录账号Id</param>
    /// <param name="itemNo">公盘|货号checkbox_apply_no</param>
    /// <param name="exactMatch">是否精确匹配，默认为false</param>
    protected IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
    {
      //找到该门店下的所有可售商品
      IQueryable<InnerItemInfo> items = GetAllQueryableItemsByBarcode(stockNo, curOperId);
      string queryText = (!string.IsNullOrEmpty(itemNo) && !string.IsNullOrWhiteSpace(itemNo.Trim())) ? itemNo.Trim() : "";
      // With empty or blank input no filter is added, so every item from the store is returned.
      if (!string.IsNullOrEmpty(queryText) && !string.IsNullOrWhiteSpace(queryText.Trim()))
      {
        if (exactMatch)
        {
          List<string> itemNos = new List<string>();
          // Barcodes are looked up in their own query and the item numbers are loaded into a list,
          // so the item filter can test them with Contains. If no barcode matches, the list stays
          // empty and this condition matches nothing.
          IQueryable<t_bd_item_barcode> queryBarcodes = Repository.t_bd_item_barcode.Where(r => r.item_barcode == queryText);
          if (queryBarcodes.Any())
          {
            itemNos = queryBarcodes.Select(r => r.item_no).Distinct().ToList();
          }
          // Exact match compares trimmed columns with the trimmed input. Barcode hits are matched
          // on item_no as stored, without trimming.
          items = items.Where(i => i.item_no.Trim() == queryText
            || (i.item_subno.Trim() == queryText)
            || (i.item_supcust.Trim() == queryText)
            || (i.item_rem.Trim() == queryText)
            || (itemNos.Contains(i.item_no))
            || (i.item_name.Trim() == queryText));
        }
        else
        {
          List<string> itemNos = new List<string>();
          IQueryable<t_bd_item_barcode> queryBarcodes = Repository.t_bd_item_barcode.Where(r => r.item_barcode.Contains(queryText));
          if (queryBarcodes.Any())
          {
            itemNos = queryBarcodes.Select(r => r.item_no).Distinct().ToList();
          }
          // Partial match looks for the text anywhere in untrimmed columns, and any item whose
          // barcode contains it also matches.
          items = items.Where(i => i.item_no.Contains(queryText)
                       || i.item_subno.Contains(queryText)
                       || i.item_supcust.Contains(queryText)
                       || i.item_rem.Contains(queryText)
                      || itemNos.Contains(i.item_no)
                      || i.item_name.Contains(queryText));
        }
      }
      // The item query is only built here and runs when the caller enumerates it; only the barcode
      // lookups have run so far.
      return items;
    }

    /// <summary>
    /// 根据公盘号去重
    /// </summary>
    /// <param name="items">商品</param>
    protected virtual List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
    {
      // Which records count as duplicates is decided by InnerItemInfoComparer. A missing
      // sale_price becomes 0.
      return items.Select(i => new DistinctInnerItemInfo()//去重
      {
        item_no = i.item_no,//公盘号
        valid_days = i.valid_days,
        item_name = i.item_name,//商品名称
        item_subno = i.item_subno,//厂商编号
        item_size = i.item_size,//规格
        item_price = i.item_price,//零售价
        item_rem = i.item_rem,//货位号
        item_supcust = i.item_supcust,//主供应商
        item_clsno = i.item_clsno,//父类
        item_brand = i.item_brand,
        item_brandname = i.item_brandname,
        unit_no = i.unit_no,
        pro_code1 = i.pro_code1,//扩展
        pro_code2 = i.pro_code2,
        pro_code3 = i.pro_code3,
        pro_code4 = i.pro_code4,
        pro_code5 = i.pro_code5,
        pro_code6 = i.pro_code6,
        main_supcust = i.main_supcust,
        purchase_spec = i.purchase_spec,
        shipment_spec = i.shipment_spec,
        purchase_tax = i.purchase_tax,
        sale_tax = i.sale_tax,
        combine_sta = i.combine_sta,
        item_stock = i.item_stock,
        status = i.status,
        stock_type = i.stock_type,
        branch_no = i.branch_no,
        sale_flag = i.sale_flag,
        price = i.price,
        base_price = i.base_price,
        sale_price = i.sale_price.HasValue ? i.sale_price.Value : 0,
        vip_price = i.vip_price,
        scheme_price = i.scheme_price,
        vip_price2 = i.vip_price2,
        vip_price3 = i.vip_price3,
        vip_price4 = i.vip_price4,
        vip_price5 = i.vip_price5,
        base_price1 = i.base_price1,
        base_price2 = i.base_price2,
        base_price3 = i.base_price3,
        base_price4 = i.base_price4,
        base_price5 = i.base_price5,
        base_price6 = i.base_price6,
        base_price7 = i.base_price7,
        base_price8 = i.base_price8,
        product_area = i.product_area,
        stock_qty = i.stock_qty,
        avg_cost = i.avg_cost,
        cr_stock_qty = i.cr_stock_qty
      }).Distinct(new InnerItemInfoComparer()).ToList();
    }

  }
}
