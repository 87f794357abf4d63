/*
 * Builds ZIDetailDTO lines from item records, recalculates the derived quantities and amounts on
 * detail and item DTOs, returns a sheet's detail lines page by page, pulls lines from a voucher,
 * and fills item data into an exported detail table. Each of the four refresh methods derives
 * large_qty, sale_total and tax_amt from real_qty, send_qty, spec, sale_price and tax. They differ
 * in whether sub_amt and send_amt are also recomputed, and the item refresh also sets avg_rate.
 * The paging and voucher methods validate their arguments, hand the query to GetInnerDetails and
 * the conversion to GetDetailDTO or ConvertVoucher2DetailDTO, then copy the result into a new
 * list. The export method runs the base export first and adds columns and values only when it
 * succeeds.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService
    {
        /// <summary>
        /// Turns one item record into a fresh detail line: item attributes are copied, every
        /// quantity and amount starts at zero, and nullable prices and package_ratio fall back to
        /// 0. Supplier, brand and class names are looked up in the repository for display.
        /// </summary>
        protected override ZIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // The supplier is matched on item.main_supcust, not item.supcust_no. Only the number
            // and name are projected, into a ZODetailDTO used as a holder.
            var supData = Repository.t_bd_supcust_info.Where(c => c.supcust_no == item.main_supcust).Select(c => new ZODetailDTO()
            {
                sup_name = c.sup_name,
                supcust_no = c.supcust_no
            });
            // An empty holder has null fields, so the ?? fallbacks in the initializer use the
            // item's own supcust_no and sup_name when no supplier row matches.
            var sup = new ZODetailDTO();
            // Any() and ToList() each run a query, and only the first row returned is used.
            if (supData != null && supData.Any())
            {
                var j = supData.ToList();
                if (j != null && j.Count > 0)
                {
                    sup = j[0];
                }
            }

            // A missing brand or class row leaves the matching names null instead of throwing.
            var brand = Repository.t_bd_item_brand.FirstOrDefault(p => p.item_brand == item.item_brand);
            var cls = Repository.t_bd_item_cls.FirstOrDefault(p => p.item_clsno == item.item_clsno);

            // item_clsno is taken from the looked-up class row, not from item.item_clsno, so both
            // class fields are null when no class row matches.
            ZIDetailDTO detail = new ZIDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                large_qty = 0.0M,
                real_qty = 0.0M,
                send_qty = 0.0M,
                sale_price = item.sale_price ?? 0.0M,
                price = item.price ?? 0.0M,
                cost_price = item.avg_cost ?? 0.0M,
                sub_amt = 0.0M,
                sale_total = 0.0M,
                tax_amt = 0.0M,
                memo = "",
                package_ratio = item.package_ratio ?? 0,
                orgi_price = 0.0M,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                item_brandname = brand == null ? null : brand.item_brandname,
                item_brand = item.item_brand,
                item_clsname = cls == null ? null : cls.item_clsname,
                item_clsno = cls == null ? null : cls.item_clsno,
                supcust_no=sup.supcust_no??item.supcust_no,
                sup_name=sup.sup_name??item.sup_name,
                stock_type = item.stock_type
            };


            return detail;
        }

        protected override void RefreshScanDetailDTO(ZIDetailDTO d)
        {
            // Whole packages from single units: real_qty 24 with spec 12 gives 2. A null spec
            // or a spec of 0 counts as 1.
            d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            // Selling value covers both ordered and extra units: sale_price 5 with real_qty 10 and
            // send_qty 2 gives 60.
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            // Takes the tax share out of a tax-inclusive amount. With sub_amt 113 and tax 0.13
            // this gives 113 × 0.13 / 1.13 = 13. sub_amt is not recomputed here, so the value
            // already on the line is used.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            // Scanned lines carry no value for extra units.
            d.send_amt = 0;
        }

        /// <summary>
        /// Recalculates an item DTO from its current quantities, like the scan refresh, and also
        /// derives the margin rate avg_rate. sub_amt is used as it stands.
        /// </summary>
        protected override void RefreshItemDTO(ZIItemDTO d)
        {
            // Same whole-package division as the scan refresh: a missing or zero spec divides by
            // 1.
            d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            decimal stotal = d.sale_total.GetValueOrDefault(0);
            // Margin share of the selling value: sale_total 200 and sub_amt 150 give (200 − 150) /
            // 200 = 0.25. A zero sale_total gives 0 instead of dividing by zero.
            d.avg_rate = stotal == 0 ? 0 : ((stotal - d.sub_amt.GetValueOrDefault(0)) / stotal);
        }

        /// <summary>
        /// For imported lines, both sub_amt and send_amt are rebuilt from price, unlike the scan
        /// refresh.
        /// </summary>
        protected override void RefreshImportDetailDTO(ZIDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            // sub_amt must be set before tax_amt, because the tax line below reads it.
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            // Extra units are valued at the purchase price: price 3 and send_qty 4 give 12.
            d.send_amt = d.price.GetValueOrDefault() * d.send_qty.GetValueOrDefault();
        }


        /// <summary>
        /// Copies the mapped import columns from one DataRow into the line, then runs the same
        /// recalculation as the single-argument overload. Each map sends a source column to a
        /// destination field named by dest.
        /// </summary>
        protected override void RefreshImportDetailDTO(ZIDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (ImportColumnMap item in columnMaps)
            {
                switch (item.dest)
                {
                    // Quantities are added to what the line already holds. If two source columns
                    // both map to real_qty, or one row is applied twice, the values add up.
                    case "send_qty":
                        d.send_qty = d.send_qty.TryDec() + importData[item.source].TryDec();
                        break;
                    case "real_qty":
                        d.real_qty = d.real_qty.TryDec() + importData[item.source].TryDec();
                        break;
                    // Price, barcode and dates overwrite the field, so the last map with the same
                    // dest wins.
                    case "price":
                        d.price = importData[item.source].TryDec();
                        break;
                    case "item_barcode":
                        d.item_barcode = importData[item.source].TryStr();
                        break;
                    case "produce_date":
                        d.produce_date = importData[item.source].TryDateTime();
                        break;
                    case "valid_date":
                        d.valid_date = importData[item.source].TryDateTime();
                        break;
                    // Destinations not listed here are ignored.
                    default: break;
                }
            }

            // Recalculation runs after all columns are applied, so it sees the summed quantities
            // and the final price.
            d.large_qty = d.real_qty.GetValueOrDefault() / (d.spec.GetValueOrDefault(0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            d.send_amt = d.price.GetValueOrDefault() * d.send_qty.GetValueOrDefault();
        }
        #region 商品明细
        /// <summary>
        /// 获取商品明细。
        /// </summary>
        /// <param name="sheetNo">单据编号。</param>
        /// <param name="branchNo">门店。</param>
        /// <param name="pageIndex">当前页索引。</param>
        /// <param name="pageSize">页尺寸。</param>
        /// <param name="total">总记录数。</param>
        /// <returns>商品明细集合。</returns>
        public List<ZIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            // A null pageIndex or pageSize passes validation and is handed on to GetInnerDetails
            // unchanged.
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var details = new List<ZIDetailDTO>();
            // total is set by GetInnerDetails, not from the number of DTOs returned.
            var query = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);

            List<ZIDetailDTO> dtos = GetDetailDTO(query, branchNo);
            // A null or empty conversion result still yields an empty list, never null.
            if (dtos != null && dtos.Any())
            {
                details.AddRange(dtos);
            }

            return details;
        }

        /// <summary>
        /// 获取商品明细。
        /// </summary>
        /// <param name="sheetNo">单据编号。</param>
        /// <param name="branchNo">门店。</param>
        /// <param name="pageIndex">当前页索引。</param>
        /// <param name="pageSize">页尺寸。</param>
        /// <param name="sort">排序字段。</param>
        /// <param name="asc">是否升序。</param>
        /// <param name="total">总记录数。</param>
        /// <returns>商品明细集合。</returns>
        public List<ZIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var details = new List<ZIDetailDTO>();
            // The sort field and direction go to the query. The converted page is then sorted
            // again in memory below.
            var query = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            List<ZIDetailDTO> dtos = GetDetailDTO(query, branchNo);
            if (dtos != null && dtos.Any())
            {
                details.AddRange(dtos);
            }
            // OrderByDetailDTOList returns a function that takes the sort field and returns a
            // function that takes the direction, so it is invoked twice in a row.
            details = this.OrderByDetailDTOList(details).Invoke(sort).Invoke(asc);

            return details;
        }

        /// <summary>
        /// 导入要货单明细。
        /// </summary>
        /// <param name="voucherNo">要货单编号。</param>
        /// <param name="inbranchNo">调入门店。</param>
        /// <param name="outBranchNo">调出门店。</param>
        /// <param name="curOperId">当前登录人。</param>
        /// <param name="curBranchNo">当前登录门店。</param>
        /// <param name="pageIndex">当前页索引。</param>
        /// <param name="pageSize">页尺寸。</param>
        /// <param name="total">总记录数。</param>
		public virtual List<ZIDetailDTO> ImportVoucherOrderDetails(string voucherNo, string inbranchNo, string outBranchNo, string curOperId, string curBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var details = new List<ZIDetailDTO>();
            var impDetails = new List<ZIDetailDTO>();
            // Calls the base class GetInnerDetails explicitly, reading the voucher's lines by
            // voucherNo with the same paging.
            var query = base.GetInnerDetails(voucherNo, pageIndex, pageSize, out total);
            // The conversion gets the in and out branches and the current branch. curOperId is not
            // used in this method.
            impDetails = ConvertVoucher2DetailDTO(query, inbranchNo, outBranchNo, curBranchNo);
            if (impDetails != null && impDetails.Count > 0)
            {
                details.AddRange(impDetails);
            }
            return details;
        }

        #endregion
        /// <summary>
        /// Returns false only when the base export fails. In that case the table is left as the
        /// base left it.
        /// </summary>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (base.Convert2ItemDetailExportDataTable(sheetNo, dt, ref error))
            {
                // A null table still returns true.
                if (dt != null)
                {
                    DataColumn dcItemName = new DataColumn("item_name");
                    DataColumn dcUnitNo = new DataColumn("unit_no");
                    DataColumn dcSize = new DataColumn("item_size");
                    DataColumn dcSupplierNo = new DataColumn("item_supcust");

                    // The extra columns are added only when the base output has an item_no column.
                    // Existing columns are reused, so running this twice adds no duplicates.
                    if (dt.Columns.Contains("item_no"))
                    {
                        #region 创建新列

                        if (!dt.Columns.Contains("item_name"))
                        {
                            dt.Columns.Add(dcItemName);
                        }
                        else
                        {
                            dcItemName = dt.Columns["item_name"];
                        }

                        if (!dt.Columns.Contains("unit_no"))
                        {
                            dt.Columns.Add(dcUnitNo);
                        }
                        else
                        {
                            dcUnitNo = dt.Columns["unit_no"];
                        }

                        if (!dt.Columns.Contains("item_size"))
                        {
                            dt.Columns.Add(dcSize);
                        }
                        else
                        {
                            dcSize = dt.Columns["item_size"];
                        }

                        if (!dt.Columns.Contains("item_supcust"))
                        {
                            dt.Columns.Add(dcSupplierNo);
                        }
                        else
                        {
                            dcSupplierNo = dt.Columns["item_supcust"];
                        }

                        #endregion
                        // SetOrdinal moves item_name to the position right after item_no, shifting
                        // the later columns right.
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            //将商品名称列调到商品编码之后
                            if (dt.Columns[i].ColumnName == "item_no")
                                dcItemName.SetOrdinal(i + 1);
                            if (dt.Columns[i].ColumnName == "item_no")
                                dcItemName.SetOrdinal(i + 1);
                        }

                    }

                    #region 查询商品并放入值

                    #region 查询商品信息
                    // Collects the distinct, non-blank item numbers, so one query fetches every
                    // item needed.
                    List<string> itemNos = new List<string>();
                    foreach (DataRow item in dt.Rows)
                    {
                        if (item["item_no"] != null && !string.IsNullOrWhiteSpace(item["item_no"].ToString()) && !itemNos.Contains(item["item_no"].ToString()))
                            itemNos.Add(item["item_no"].ToString());
                    }
                    // The Contains over a list becomes a single IN query. Only the four fields
                    // written back to the table are projected.
                    var infos = Repository.t_bd_item_info.Where(p => itemNos.Contains(p.item_no)).Select(p => new
                    {
                        item_name = p.item_name,
                        item_no = p.item_no,
                        unit_no = p.unit_no,
                        item_size = p.item_size,
                        item_supcust = p.item_supcust
                    }).ToList();

                    #endregion

                    if (infos != null && infos.Count > 0)
                    {
                        foreach (DataRow item in dt.Rows)
                        {
                            //如果有商品编码
                            if (item["item_no"] != null && !string.IsNullOrWhiteSpace(item["item_no"].ToString()))
                            {
                                // Rows are matched to item data in memory by item number.
                                var info = infos.FirstOrDefault(p => p.item_no == item["item_no"].ToString());
                                // A match with a blank item_name is skipped, so the row keeps the
                                // values it had. A valid match overwrites all four columns.
                                if (info != null && !string.IsNullOrWhiteSpace(info.item_name))
                                {
                                    item["item_name"] = info.item_name;
                                    item["unit_no"] = info.unit_no;
                                    item["item_size"] = info.item_size;
                                    item["item_supcust"] = info.item_supcust;
                                }
                                continue;
                            }
                        }
                    }

                    #endregion
                }

                // Reports success even when no item matched or no columns were added.
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
