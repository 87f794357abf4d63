/*
 * Builds and recalculates purchase detail lines. Convert2TDetailDTO makes a new line from an item
 * lookup, filling supplier, brand, class and measure flag from the repository and starting every
 * quantity and amount at zero. The refresh methods then derive the large-pack quantity, retail
 * total, tax, margin, price difference and untaxed income from real_qty, send_qty, spec, prices
 * and tax. The import variants also recompute sub_amt and send_amt, and one of them first merges
 * values from an imported DataRow. GetDetails checks the paging arguments, fetches stored detail
 * rows through GetInnerDetails, converts them with GetDetailDTO and, in one overload, sorts them.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel.DataAnnotations;
    using EVMETOR.ESHOP5.Application;
    using System.Data.Entity;
    using System.Linq.Expressions;
    using System.Data;

    public partial class PIAppService
    {
        protected override PIDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // The supplier query is deferred, so Any and ToList each run it against the store;
            // only the first matching row is used.
            IQueryable<PODetailDTO> q = this.Repository.t_bd_supcust_info
                .Where(c => c.supcust_no == item.main_supcust)
                .Select(c => new PODetailDTO
                {
                    sup_name = c.sup_name,
                    supcust_no = c.supcust_no
                });
            // An empty DTO stands in when no supplier matches, so its null supcust_no and sup_name
            // make the ?? below fall back to the item's own supplier values.
            PODetailDTO sup = new PODetailDTO();
            if (q != null && q.Any())
            {
                List<PODetailDTO> list = q.ToList();
                if (list != null && list.Count > 0)
                {
                    sup = list[0];
                }
            }//end if
            // Brand and class may be missing; their names then stay null.
            t_bd_item_brand brand = this.Repository.t_bd_item_brand.FirstOrDefault(p => p.item_brand == item.item_brand);
            // item_clsno is taken from the class row, not the item, so it ends up null when no
            // class row matches, while item_brand is always copied from the item.
            t_bd_item_cls cls = this.Repository.t_bd_item_cls.FirstOrDefault(p => p.item_clsno == item.item_clsno);
            // Quantities and computed amounts start at zero, and nullable prices and package_ratio
            // default to 0, so the refresh methods can later fill the derived fields from real
            // input.
            PIDetailDTO d = new PIDetailDTO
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
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                large_qty = 0,
                real_qty = 0,
                send_qty = 0,
                sale_price = item.sale_price ?? 0,      // 零售价
                price = item.price ?? 0,                // 含税采购价
                cost_price = item.avg_cost ?? 0,        // 移动平均价
                sub_amt = 0,                            // 采购金额
                sale_total = 0,                         // 零售金额
                tax_amt = 0,                            // 税额
                memo = "",                              // 备注
                place_no = item.place_no,               // 产地编码
                place_name = item.place_name,           // 产地名称
                package_ratio = item.package_ratio ?? 0,       // 换算系数
                untaxed_income = 0,                     // 未税收入额
                item_brandname = brand != null ? brand.item_brandname : null,
                item_brand = item.item_brand,           // 品牌号
                item_clsname = cls != null ? cls.item_clsname : null,
                item_clsno = cls != null ? cls.item_clsno : null,
                valid_days = item.valid_days,           //有效期
                box_conn_qty = item.box_conn_qty,       //箱CD条码
                vip_price = item.vip_price,             //会员价
                supcust_no = sup.supcust_no ?? item.supcust_no, //供应商
                sup_name = sup.sup_name ?? item.sup_name,      //供应商
                measure_flag = this.Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item.item_no).measure_flag
            };
            return d;
        }

        /// <summary>
        /// 更新扫码信息时,更新DTO中各项数据
        /// </summary>
        /// <param name="d">PIDetailDTO</param>
        protected override void RefreshScanDetailDTO(PIDetailDTO d)
        {
            // sub_amt is not recomputed here, so every amount below builds on the sub_amt the line
            // already holds; sale_total must be set before avg_rate and difference_price read it.
            // Example: real_qty 24, spec 12 gives large_qty 2; a null spec divides by 1.
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);     // 大包装数量
            d.sale_total = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));   // 零售金额
            // Example: sub_amt 113, tax 0.13 gives 113 * 0.13 / 1.13 = 13.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);// 税额 = 采购不含税金额 * 采购税率 / (采购税率 + 1)
            // Scan refresh always clears send_amt, unlike the import refresh, which prices the
            // free quantity.
            d.send_amt = 0;               // 赠送金额
            decimal sale_total = d.sale_total ?? 0;
            // A zero retail total yields a rate of 0 rather than a division. Example: sale_total
            // 200, sub_amt 150 gives (200 - 150) / 200 = 0.25.
            d.avg_rate = (sale_total == 0) ? 0 : (sale_total - (d.sub_amt ?? 0)) / sale_total;   //平均毛利率 = (零售金额 - 含税采购金额) / 零售金额
            d.difference_price = sale_total - (d.sub_amt ?? 0);     // 差价 = 零售金额 - 采购金额
            // Example: sub_amt 113, tax 0.13 gives 100, so untaxed_income plus tax_amt equals
            // sub_amt.
            d.untaxed_income = (d.sub_amt ?? 0) / ((d.tax ?? 0) + 1);// 未税收入金额 = 含税采购金额 / (采购税率 + 1)
        }

        /// <summary>
        /// 刷新允许被用户手工更改的项目数据
        /// </summary>
        /// <remarks>
        /// 1)大包装数量、2)零售金额、3)税额、4)平均毛利率、5)差价、6)未税收入额
        /// </remarks>
        /// <param name="d"></param>
        protected override void RefreshItemDTO(PIItemDTO d)
        {
            // Same formulas as the scan refresh, applied to a PIItemDTO; sub_amt is used as
            // already set, and send_amt is left untouched.
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);     // 大包装数量
            d.sale_total = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));   // 零售金额
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);// 税额 = 采购不含税金额 * 采购税率 / (采购税率 + 1)
            decimal sale_total = d.sale_total ?? 0;
            d.avg_rate = (sale_total == 0) ? 0 : (sale_total - (d.sub_amt ?? 0)) / sale_total;   //平均毛利率 = (零售金额 - 含税采购金额) / 零售金额
            d.difference_price = sale_total - (d.sub_amt ?? 0);     // 差价 = 零售金额 - 采购金额
            d.untaxed_income = (d.sub_amt ?? 0) / ((d.tax ?? 0) + 1);// 未税收入金额 = 含税采购金额 / (采购税率 + 1)
        }

        /// <summary>
        ///  上传更新时毫无条件的更新明细的派生字段（注意，只能用于新记录生成，因为该方法无差别地覆盖已有数据）
        /// </summary>
        /// <param name="d">明细DTO数据实体</param>
        protected override void RefreshImportDetailDTO(PIDetailDTO d)
        {
            // Only the exact string "0" in box_conn_qty forces a zero large-pack quantity; any
            // other value, null included, divides real_qty by spec.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;//大包装数量
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);     // 大包装数量
            }

            // sub_amt is rebuilt before tax_amt, avg_rate, difference_price and untaxed_income
            // read it, and counts only real_qty, not send_qty. Example: price 5, real_qty 20 gives
            // 100.
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);              // 采购不含税金额 (采购价 * 实收数量）
            d.sale_total = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));     // 零售金额
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);// 税额 = 采购不含税金额 * 采购税率 / (采购税率 + 1)
            decimal sale_total = d.sale_total ?? 0;              // 先存储零售金额
            d.avg_rate = (sale_total == 0) ? 0 : (sale_total - (d.sub_amt ?? 0)) / sale_total;   //平均毛利率 = (零售金额 - 含税采购金额) / 零售金额
            // Free goods are valued at the purchase price but kept out of sub_amt. Example: price
            // 5, send_qty 4 gives send_amt 20.
            d.send_amt = (d.price ?? 0) * (d.send_qty ?? 0);              // 赠送金额
            d.difference_price = sale_total - (d.sub_amt ?? 0);     // 差价 = 零售金额 - 采购金额
            d.untaxed_income = (d.sub_amt ?? 0) / ((d.tax ?? 0) + 1);// 未税收入金额 = 含税采购金额 / (采购税率 + 1)
        }

        /// <summary>
        /// 刷新扫描生成数据中实际数量和金额
        /// </summary>
        protected override void RefreshImportDetailDTO(PIDetailDTO d, List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            // Each mapping copies the DataRow column named by source into the field named by dest;
            // any dest not listed below is ignored. Quantities are added to what the line already
            // holds, so importing the same item again accumulates: real_qty 10 plus an imported 5
            // gives 15. A second mapping to the same quantity field adds twice.
            foreach (ImportColumnMap cm in columnMaps)
            {
                switch (cm.dest)
                {
                    case "send_qty":
                        d.send_qty = SIConverter.TryDec(d.send_qty) + SIConverter.TryDec(importData[cm.source]);// 赠送数量
                        break;
                    case "real_qty":
                        d.real_qty = SIConverter.TryDec(d.real_qty) + SIConverter.TryDec(importData[cm.source]); // 实际数量
                        break;
                    case "price":
                        // Price, barcode and dates replace the existing value instead of
                        // accumulating.
                        d.price = SIConverter.TryDec(importData[cm.source]);                                     // 采购价
                        break;
                    case "item_barcode":
                        d.item_barcode = SIConverter.TryStr(importData[cm.source]);
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[cm.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[cm.source]);
                        break;
                }
            }
            // After the merge the derived fields are recomputed with the same rules as the
            // single-argument import refresh.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;//大包装数量
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);     // 大包装数量
            }

            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);           //  采购不含税金额 (采购价 * 实收数量）
            d.sale_total = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));     // 零售金额
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / ((d.tax ?? 0) + 1);// 税额 = 采购不含税金额 * 采购税率 / (采购税率 + 1)
            decimal sale_total = d.sale_total ?? 0;               // 先存储零售金额
            d.avg_rate = (sale_total == 0) ? 0 : (sale_total - (d.sub_amt ?? 0)) / sale_total;   //平均毛利率 = (零售金额 - 含税采购金额) / 零售金额
            d.send_amt = (d.price ?? 0) * (d.send_qty ?? 0);              // 赠送金额
            d.difference_price = sale_total - (d.sub_amt ?? 0);     // 差价 = 零售金额 - 采购金额
            d.untaxed_income = (d.sub_amt ?? 0) / ((d.tax ?? 0) + 1);// 未税收入金额 = 含税采购金额 / (采购税率 + 1)
        }

        /// <summary>
        /// Get detail dto list
        /// </summary>
        /// <param name="sheetNo">单据号码</param>
        /// <param name="branchNo">门店</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="total">数据量</param>
        /// <returns>DetailDTO list</returns>
        public List<PIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // A null pageIndex or pageSize passes validation and goes to GetInnerDetails
            // unchanged; only negative indexes and non-positive sizes are rejected.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (pageIndex != null && pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize != null && pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            List<PIDetailDTO> result = new List<PIDetailDTO>();

            // total is set by GetInnerDetails; the returned list is never null and is empty when
            // no rows convert.
            IQueryable<t_pm_sheet_detail> detail_arr = this.GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            List<PIDetailDTO> detail_dto = this.GetDetailDTO(detail_arr, branchNo);
            if (detail_dto != null && detail_dto.Any())
            {
                result.AddRange(detail_dto);
            }
            return result;
        }

        /// <summary>
        /// Get detail dto list
        /// </summary>
        /// <param name="sheetNo">单据号码</param>
        /// <param name="branchNo">门店</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="sort">排序字段</param>
        /// <param name="asc">排序规则</param>
        /// <param name="total">数据量</param>
        /// <returns>DetailDTO list</returns>
        public List<PIDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, Boolean asc, out int total)
        {
            // Same checks as the unsorted overload.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException("sheetNo");
            }
            if (pageIndex != null && pageIndex < 0)
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize != null && pageSize <= 0)
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            }
            List<PIDetailDTO> result = new List<PIDetailDTO>();

            // sort and asc are also handed to GetInnerDetails together with the paging values.
            IQueryable<t_pm_sheet_detail> detail_arr = this.GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            List<PIDetailDTO> detail_dto = this.GetDetailDTO(detail_arr, branchNo);
            if (detail_dto != null && detail_dto.Any())
            {
                result.AddRange(detail_dto);
            }
            // OrderByDetailDTOList returns a function of sort that returns a function of asc, so
            // the two Invoke calls apply both; this in-memory sort reorders only the rows already
            // returned.
            result = this.OrderByDetailDTOList(result).Invoke(sort).Invoke(asc);
            return result;
        }
    }
}
