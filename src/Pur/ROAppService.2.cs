using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.MiniUI;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.WebClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO,
                                                            t_pm_sheet_master, t_pm_sheet_detail>
    {
        public override List<t_pm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {

            //加载单据信息
            string strSql = @"select * from t_pm_sheet_detail  where sheet_no=@p0 ";

            //单据明细
            var dbSheetDetail = Repository.Database.SqlQuery<t_pm_sheet_detail>(strSql.ToString(), sheetNo).ToList<t_pm_sheet_detail>();
            //根据单据明细物料编码查询物料名称
            var itemNos = dbSheetDetail.Select(c => c.item_no).ToList<string>();
            // With no detail rows the item lookup is skipped, since an empty IN list would be
            // invalid SQL; the empty list is returned as is.
            if (itemNos.Count == 0)
                return dbSheetDetail;
            var s_itemNos = "";

            foreach (var linqs in itemNos)
            {
                // Each item number is trimmed, single quotes are doubled and the value is quoted,
                // so "A'1 " becomes 'A''1', and a trailing comma is added.
                s_itemNos = s_itemNos + "'" + linqs.ToString().Trim().Replace("'", "''") + "',";
            }
            // Drops the last comma, so 'A1','B2', becomes 'A1','B2' for the IN clause.
            s_itemNos = s_itemNos.TrimEnd(',');
            string itemsql = string.Format(@"select item_no ,item_name from t_bd_item_info  where item_no in ({0}) ", s_itemNos);
            var ItemsInfo = Repository.Database.SqlQuery<ROItemAddDTO>(itemsql.ToString()).ToList<ROItemAddDTO>();

            // This is an inner join, so a detail row whose item_no has no t_bd_item_info match is
            // left out of the result, and an item_no matching several info rows gives several
            // output rows.
            var ItemsInfo_LianJie = dbSheetDetail.Join<t_pm_sheet_detail, ROItemAddDTO, string, t_pm_sheet_detail>(ItemsInfo,
                                                    i => i.item_no, e => e.item_no, (i, e) =>
                                                    {

                                                        // Builds a new detail object and copies only the
                                                        // listed columns plus item_name; any other column of
                                                        // the loaded row keeps its default value.
                                                        var item = new t_pm_sheet_detail();
                                                        item.flow_id = i.flow_id;
                                                        item.sheet_no = i.sheet_no;
                                                        item.item_no = i.item_no;
                                                        item.row_id = i.row_id;
                                                        item.order_qty = i.order_qty;
                                                        item.large_qty = i.large_qty;
                                                        item.real_qty = i.real_qty;
                                                        item.send_qty = i.send_qty;
                                                        item.orgi_price = i.orgi_price;
                                                        item.valid_price = i.valid_price;
                                                        item.sub_amt = i.sub_amt;
                                                        item.tax = i.tax;
                                                        item.sale_price = i.sale_price;
                                                        item.come_num = i.come_num;
                                                        item.memo = i.memo;
                                                        item.produce_date = i.produce_date;
                                                        item.item_barcode = i.item_barcode;
                                                        item.valid_date = i.valid_date;
                                                        item.item_name = e.item_name;
                                                        return item;
                                                    }
                                                ).ToList<t_pm_sheet_detail>();


            // The joined list replaces the loaded rows, so callers get only rows with a matching
            // item.
            return dbSheetDetail = ItemsInfo_LianJie;
        }
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var name = base.GenerateItemDetailsExportFileName(sheetNo);
            name = "采购退货" + name;
            return name;
        }

        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Calls the base item-details name builder, not a separate item-number one, so both
            // export files get the same base name with the purchase-return prefix.
            string name = base.GenerateItemDetailsExportFileName(sheetNo);
            name = "采购退货" + name;
            return name;
        }

        /// <summary>
        /// Always returns exactly one totals row whose item_no is the totals label, even when
        /// details is null or empty.
        /// </summary>
        public override List<RODetailDTO> GetFooterDTO(List<RODetailDTO> details)
        {
            List<RODetailDTO> result = new List<RODetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal send_qty = 0;
                decimal sub_amt = 0;
                decimal sale_total = 0;
                decimal tax_amt = 0;
                decimal not_tax_amt = 0;
                decimal send_amt = 0;

                foreach (var item in details)
                {
                    // Null quantities and amounts count as zero, so rows 2, null and 3 give a
                    // total of 5.
                    large_qty += (item.large_qty ?? 0);
                    real_qty += (item.real_qty ?? 0);
                    send_qty += (item.send_qty ?? 0);
                    sub_amt += (item.sub_amt ?? 0);
                    sale_total += (item.sale_total ?? 0);
                    tax_amt += (item.tax_amt ?? 0);
                    not_tax_amt += (item.not_tax_amt ?? 0);
                    send_amt += (item.send_amt ?? 0);
                }

                var model = new RODetailDTO();
                model.item_no = "合计";
                model.large_qty = large_qty;
                model.real_qty = real_qty;
                model.send_qty = send_qty;
                model.sub_amt = sub_amt;
                model.sale_total = sale_total;
                model.tax_amt = tax_amt;
                model.not_tax_amt = not_tax_amt;
                model.send_amt = send_amt;

                result.Add(model);
            }
            // 如果不存在记录的话， 构造一个合计行的记录
            if (result.Count == 0)
            {
                // With no details this row has only the label set; every numeric field keeps its
                // default.
                var model = new RODetailDTO();
                model.item_no = "合计";
                result.Add(model);
            }
            return result;
        }

        /// <summary>
        /// 回车选品 查询条件
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Without an item number or operator no prices are filled in and _curBranchNo stays
            // unchanged.
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId))
                return;
            var itemNos = new List<string>() { item.item_no };
            // A missing supplyNo key gives an empty supplier number for the price lookups.
            var supply_no = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var ValidPrices = new List<PriceDTO>();
            var salePrices = new List<PriceDTO>();
            var validpricesdlr = new List<PriceDTON>();
            var avgCost = new List<PriceDTO>();
            ValidPrices = GetValidPrice(stockNo, supply_no, itemNos);

            // A failure in the post-promotion price lookup is swallowed, and the supplier price
            // set from GetValidPrice stays in place.
            try
            {
                validpricesdlr = GetValidPriceAfterPF(stockNo, supply_no, itemNos);
            }
            catch (Exception ex)
            {
                  
            }
            // "2" is passed to getItemPriceBase as its price kind argument when reading the sale
            // price.
            salePrices = getItemPriceBase(itemNos, stockNo, "2");
            avgCost = GetAvgCost(itemNos, stockNo);
            // First with a predicate throws if the list is non-empty but holds no entry for this
            // item_no.
            if (ValidPrices != null && ValidPrices.Count > 0)
                item.price = ValidPrices.First(p => p.item_no == item.item_no).price;
            // A non-null post-promotion price overrides the supplier price set just above; a null
            // price there leaves the supplier price as it was.
            if (validpricesdlr != null && validpricesdlr.Count > 0&&validpricesdlr.First(p => p.item_no == item.item_no).price!=null)
                item.price = validpricesdlr.First(p => p.item_no == item.item_no).price;
            if (salePrices != null && salePrices.Count > 0)
                item.sale_price = salePrices.First(p => p.item_no == item.item_no).price;
            if (avgCost != null && avgCost.Count > 0)
                item.avg_cost = avgCost.First(p => p.item_no == item.item_no).price;
            // Records the current branch on the service instance, only after all prices have been
            // set.
            _curBranchNo = curBranchNo;
        }

        /// <summary>
        /// 扫码查询条件
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 选品带出物料查询条件列表
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
    }
}
