/*
 * Post-processes purchase order detail data around import and export. After the base import, each
 * imported row's barcode, sale total and tax amount are recomputed. After the base item-detail
 * export, the table is filled with each item's name, unit and size, looked up from the item master
 * by item_no. Both overrides run the base step first and work on the data it produced.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ZOAppService
    {
        
        protected override void GetImportAfter(System.Collections.Generic.Dictionary<string, object> dicQueryParams, System.Collections.Generic.List<ZODetailDTO> ret)
        {
            base.GetImportAfter(dicQueryParams, ret);
            if (ret != null && ret.Count > 0)
            {
                foreach (var item in ret)
                {
                    // The barcode is kept only for stock type "P"; every other type gets an empty
                    // string.
                    item.item_barcode = item.stock_type == "P" ? item.item_barcode : "";
                    // Missing values count as zero, so price 2.5 with real_qty 4 and send_qty 2
                    // gives 2.5 × 6 = 15.
                    item.sale_total = (item.sale_price ?? decimal.Zero) * ((item.real_qty ?? decimal.Zero) + (item.send_qty ?? decimal.Zero));
                    // Treats sub_amt as tax-inclusive and takes out the tax part, so sub_amt 113
                    // at tax 0.13 gives 113 × 0.13 / 1.13 = 13.
                    item.tax_amt = (item.sub_amt ?? decimal.Zero) * (item.tax ?? decimal.Zero) / (decimal.One + (item.tax ?? decimal.Zero));
                }
            }
        }

        /// <summary>
        /// 特殊处理 商品明细模板导出
        /// </summary>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, System.Data.DataTable dt, ref string error)
        {
            // If the base export fails, the method returns false with the error the base set, and
            // the table is not enriched.
            if (!base.Convert2ItemDetailExportDataTable(sheetNo, dt, ref error))
            {
                return false;
            }
            // A table without an item_no column is returned unchanged, and the method still
            // reports success.
            if (dt != null && dt.Columns.Contains("item_no"))
            {
                // An existing item_name column is reused; otherwise a new column is added at the
                // end and its values stay empty until filled.
                System.Data.DataColumn dcName = new System.Data.DataColumn("item_name");
                if (!dt.Columns.Contains("item_name"))
                {
                    dt.Columns.Add(dcName);
                }
                else
                {
                    dcName = dt.Columns["item_name"];
                }
                System.Data.DataColumn dcUnit = new System.Data.DataColumn("unit_no");
                if (!dt.Columns.Contains("unit_no"))
                {
                    dt.Columns.Add(dcUnit);
                }
                else
                {
                    dcUnit = dt.Columns["unit_no"];
                }
                System.Data.DataColumn dcSize = new System.Data.DataColumn("item_size");
                if (!dt.Columns.Contains("item_size"))
                {
                    dt.Columns.Add(dcSize);
                }
                else
                {
                    dcSize = dt.Columns["item_size"];
                }
                // Moves item_name to the position right after item_no.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (dt.Columns[i].ColumnName == "item_no")
                        dcName.SetOrdinal(i + 1);
                    if (dt.Columns[i].ColumnName == "item_no")
                        dcName.SetOrdinal(i + 1);
                }
                // Gathers distinct, non-blank item numbers so one query can fetch every item
                // master record needed.
                var itemNos = new System.Collections.Generic.List<string>();
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    if (row["item_no"] != null && !string.IsNullOrWhiteSpace(row["item_no"].ToString()))
                    {
                        if (!itemNos.Contains(row["item_no"].ToString()))
                            itemNos.Add(row["item_no"].ToString());
                    }
                }
                var tmps = this.Repository.t_bd_item_info.Where(p => itemNos.Contains(p.item_no)).Select(p => new { ItemName = p.item_name, ItemNo = p.item_no, UnitNo = p.unit_no, ItemSize = p.item_size }).ToList();
                if (tmps != null && tmps.Count > 0)
                {
                    foreach (System.Data.DataRow row in dt.Rows)
                    {
                        if (row["item_no"] != null && !string.IsNullOrWhiteSpace(row["item_no"].ToString()))
                        {
                            var model = tmps.FirstOrDefault(p => p.ItemNo == row["item_no"].ToString());
                            // Rows whose item is not found, or whose name is blank, keep their
                            // current values; otherwise name, unit and size are written together.
                            if (model != null && !string.IsNullOrWhiteSpace(model.ItemName))
                            {
                                row["item_name"] = model.ItemName;
                                row["unit_no"] = model.UnitNo;
                                row["item_size"] = model.ItemSize;
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
