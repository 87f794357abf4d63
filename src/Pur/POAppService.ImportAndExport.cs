/*
 * Post-processes purchase order data for import and export. The import hook derives line values
 * from each imported detail after the base import has run. The export hook takes the item detail
 * table built by the base class and adds each item's name, unit and size, looked up from item info
 * by item number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService
    {
        protected override void GetImportAfter(Dictionary<string, object> dicQueryParams, List<PODetailDTO> ret)
        {
            // The base import runs first, so the values derived below are computed from the
            // details it returns.
            base.GetImportAfter(dicQueryParams, ret);
            if (ret != null && ret.Count > 0)
            {
                foreach (PODetailDTO p in ret)
                {
                    // The barcode is kept only when stock_type is "P" and is blanked for every
                    // other stock type.
                    p.item_barcode = p.stock_type == "P" ? p.item_barcode : "";
                    // Null price or quantities count as 0. For example, price 2, real_qty 3 and
                    // send_qty 1 give 2 × 4 = 8.
                    p.sale_total =p.sale_price.GetValueOrDefault(0) *(p.real_qty.GetValueOrDefault(0)+p.send_qty.GetValueOrDefault(0));
                    // Takes the tax share out of a tax-inclusive sub amount. For example, sub_amt
                    // 113 with tax 0.13 gives 113 × 0.13 / 1.13 = 13.
                    p.tax_amt = p.sub_amt.GetValueOrDefault(0) * p.tax.GetValueOrDefault(0) / (1 + p.tax.GetValueOrDefault(0));
                }
            }


        }


        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            // If the base conversion fails, it returns false and leaves its message in error.
            if (!base.Convert2ItemDetailExportDataTable(sheetNo, dt, ref error))
                return false;
            // Enrichment only happens when the table has an item_no column. A null table still
            // returns true.
            if (dt != null && dt.Columns.Contains("item_no"))
            {
                // Each column is reused if it already exists, or added at the end of the table
                // otherwise.
                DataColumn item_name,unit_no, item_size;
                item_name = new DataColumn("item_name");
                if (!dt.Columns.Contains("item_name"))
                    dt.Columns.Add(item_name);
                else
                    item_name = dt.Columns["item_name"];
                unit_no = new DataColumn("unit_no");
                if (!dt.Columns.Contains("unit_no"))
                    dt.Columns.Add(unit_no);
                else
                    unit_no = dt.Columns["unit_no"];
                item_size = new DataColumn("item_size");
                if (!dt.Columns.Contains("item_size"))
                    dt.Columns.Add(item_size);
                else
                    item_size = dt.Columns["item_size"];
                // Moves item_name so that it sits directly after item_no.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (dt.Columns[i].ColumnName == "item_no")
                        item_name.SetOrdinal(i + 1);
                    if (dt.Columns[i].ColumnName == "item_no")
                        item_name.SetOrdinal(i + 1);
                }

                {
                    //itemno 名称货号装填
                    List<string> itemNos = new List<string>();
                    foreach (DataRow row in dt.Rows)
                    {
                        // Collects distinct, non-blank item numbers so that one query covers every
                        // row.
                        if (row["item_no"] != null && !string.IsNullOrWhiteSpace(row["item_no"].ToString())
                            &&!itemNos.Contains(row["item_no"].ToString()))
                            itemNos.Add(row["item_no"].ToString());
                    }
                    // Only the four fields that are copied into the rows are loaded.
                    var list = this.Repository.t_bd_item_info.Where(p => itemNos.Contains(p.item_no)).Select(p => new { p.item_name, p.item_no,p.unit_no,p.item_size }).ToList();

                    if (list != null && list.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            if (row["item_no"] != null && !string.IsNullOrWhiteSpace( row["item_no"].ToString()))
                            {
                                // Finds the first loaded item whose number matches the row's item
                                // number.
                                var itemName = list.Where(p => p.item_no == row["item_no"].ToString()).FirstOrDefault();
                                // When the name is blank, unit and size are also left unfilled for
                                // that row.
                                if (itemName != null && !string.IsNullOrWhiteSpace(itemName.item_name))
                                {
                                    row["item_name"] = itemName.item_name;
                                    row["unit_no"] = itemName.unit_no;
                                    row["item_size"] = itemName.item_size;
                                }
                            }
                        }
                    }
                }
            }
            // Still returns true when none of the items were found.
            return true;
        }


    }
}
