using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Division.Contract;
using EVMETOR.ESHOP5.Domain.Offer.Contract;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Sale;
using EVMETOR.ESHOP5.Domain.Sale.Contract;
using EVMETOR.ESHOP5.Domain.Stock.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Without an operator nothing is priced and the item is left untouched.
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId)) return;
            var itemNoList = new List<string> { item.item_no };
            // A missing supplyNo key gives an empty string, so prices are looked up for no
            // particular supplier.
            dynamic supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = new List<PriceDTO>();
            var salePriceLst = new List<PriceDTO>();
            var pfPriceLst = new List<PriceDTON>();
            priceLst = this.GetValidPrice(stockNo, supplyNo, itemNoList);

            // pur_no_pf defaults to "0", so the price lookup after PF runs unless the setting is
            // changed. Its failures are swallowed and leave pfPriceLst empty, so the plain valid
            // price stays in force.
            if (_sysSrv.GetSystemValByVarId("pur_no_pf", "0", true) == "0")
            {
                try
                {
                    pfPriceLst = this.GetValidPriceAfterPF(stockNo, supplyNo, itemNoList);
                }
                catch (Exception ex) { }
            }

            salePriceLst = this.getItemPriceBase(itemNoList, stockNo, "2");
            
            if (priceLst != null && priceLst.Count > 0)
                item.price = priceLst.First(p => p.price_type == "2").price;
            if (pfPriceLst != null && pfPriceLst.Count > 0)
            {
                // First(), not FirstOrDefault(): a non-empty list with no type "2" or "6" entry
                // throws here, outside the try above. When found, a non-null value overrides the
                // supplier-agreement price set just before.
                var pf = pfPriceLst.First(p => p.price_type == "2" || p.price_type == "6").price;
                if (pf.HasValue)
                    item.price = pf;
            }
            if (salePriceLst != null && salePriceLst.Count > 0)
                item.sale_price = salePriceLst.First(p => p.price_type == "2").price;
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Scan, item selection and import share the same base filter.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        public override void CompletePriceInfo(List<PODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Empty input or no operator leaves every line unchanged.
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId)) return;
            // Lookups are batched once for all lines and then matched per line by item_no;
            // duplicate item numbers get the same prices.
            var itemNoList = items.Select(p => p.item_no).ToList();
            dynamic supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var priceLst = new List<PriceDTO>();
            var salePriceLst = new List<PriceDTO>();
            var costPriceList = new List<PriceDTO>();
            var pfPriceLst = new List<PriceDTON>();

            priceLst = this.GetValidPrice(stockNo, supplyNo, itemNoList);

            if (_sysSrv.GetSystemValByVarId("pur_no_pf", "0", true) == "0")
            {
                try
                {
                    pfPriceLst = this.GetValidPriceAfterPF(stockNo, supplyNo, itemNoList);
                }
                catch (Exception ex) { }
            }

            salePriceLst = this.getItemPriceBase(itemNoList, stockNo, "2");
            costPriceList = this.GetAvgCost(itemNoList, stockNo);

            items.ForEach(item =>
            {

                // Order matters: the supplier-agreement price is set first and a PF price of type
                // "2" or "6" with a value replaces it. A line with no match in either list keeps
                // the price it came in with.
                if (priceLst != null && priceLst.Count > 0)
                {
                    var _p = priceLst.FirstOrDefault(p => p.price_type == "2" && p.item_no == item.item_no);
                    if (_p != null)
                    {
                        item.price = _p.price;
                    }
                }

                if (pfPriceLst != null && pfPriceLst.Count > 0)
                {
                    var _pf = pfPriceLst.FirstOrDefault(p => (p.price_type == "2" || p.price_type == "6") && p.item_no == item.item_no);
                    if (_pf != null)
                    {
                        if (_pf.price.HasValue)
                            item.price = _pf.price;
                    }
                }

                if (salePriceLst != null && salePriceLst.Count > 0)
                {
                    var _s = salePriceLst.FirstOrDefault(p => p.price_type == "2" && p.item_no == item.item_no);
                    if (_s != null)
                        item.sale_price = _s.price;
                }

                if (costPriceList != null && costPriceList.Count > 0)
                {
                    // Average cost is stored under price_type "6"; lines with no match keep their
                    // existing avg_cost.
                    var _c = costPriceList.FirstOrDefault(p => p.price_type == "6" && p.item_no == item.item_no);
                    if (_c != null)
                        item.avg_cost = _c.price;
                }
            });

        }



        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.NoLimited;
            grantData = string.Empty;

            //检查数据权限
            var dataRights = _grantSrv.GetDataRights(operId);
            // An operator with no data rights at all gets false, meaning no data may be seen. Any
            // NoLimited right returns true with type NoLimited and an empty grantData.
            if (!dataRights.Any())
            {
                return false;
            }
            else if (!dataRights.Any(e => e.dataRightType == DataRightType.NoLimited))
            {
                List<string> categoryNoStrLst;
                // When both category and in/out rights exist, the later entry in the list wins,
                // because type and grantData are overwritten rather than merged. Example: typeList
                // ["01","02"] gives grantData "'01','02'", which is ready to drop into a SQL IN
                // list. Rights with an empty typeList leave the output unchanged, so the method
                // can return true with NoLimited.
                foreach (var item in dataRights)
                {
                    if (item.dataRightType == DataRightType.CtgLimited)
                    {
                        if (item.typeList.Count > 0)
                        {
                            type = DataRightType.CtgLimited;
                            categoryNoStrLst = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                            grantData = string.Join(",", categoryNoStrLst);
                        }
                    }
                    if (item.dataRightType == DataRightType.InOutLimited)
                    {
                        if (item.typeList.Count > 0)
                        {
                            type = DataRightType.InOutLimited;
                            categoryNoStrLst = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                            grantData = string.Join(",", categoryNoStrLst);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 采购订单有效期
        /// </summary>
        public int POValidDay
        {
            get { return _poSetSrv.POValidDay(); }
        }

        /// <summary>
        /// 采用主供应商
        /// </summary>
        public bool UseMainSupply
        {
            get { return _poSetSrv.UseMainSupply(); }
        }

        /// <summary>
        /// 入库价大于成本价时提示
        /// </summary>
        public bool PromptInPriceLargerCost
        {
            get { return _poSetSrv.PromptInPriceLargerCost(); }
        }

        /// <summary>
        /// 入库价大于配货指导价时提示
        /// </summary>
        public bool PromptInPriceLargerInfoIn
        {
            get { return _poSetSrv.PromptInPriceLargerInfoIn(); }
        }

        /// <summary>
        /// 自动计算价格
        /// </summary>
        public bool AutoCalcPrice
        {
            get { return _poSetSrv.AutoCalcPrice(); }
        }

        /// <summary>
        /// 忽略批次
        /// </summary>
        public bool IgnoreItemBatch
        {
            get { return _poSetSrv.IgnoreItemBatch(); }
        }

        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            var _items = items ?? new List<InnerItemInfo>();
            if (_items.Count == 0)
            {
                // The items passed in are the matches for itemNo; none means the code is unknown
                // or invalid.
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // A single match gets a specific reason for rejection; the checks run in this order,
            // so the first failing one sets msg.
            if (_items.Count == 1)
            {
                var item = _items.First();
                // Only status "1" allows purchasing.
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                // The item must manage stock or be a bundle (combine_sta "1").
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                // sale_flag "3" means purchasing is stopped and "2" means the item is retired;
                // both block purchasing.
                if (item.sale_flag == "3")
                {
                    msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", itemNo);
                    return 0;
                }
                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // With several matches no single-item message is produced; items are filtered instead.
            // Here combine_sta "P" also passes, which the single-item checks above do not accept.
            validItems = _items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Requires item_stock == "1", so the bracketed condition is always true and bundled
            // items without stock management are dropped, unlike ValidateItems.
            var validItems = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Same rules and order as the single-item branch of ValidateItems, applied to one
            // already distinct item.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        protected override Func<PODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // The base ordering is kept for any column not listed here, including an unknown name.
            Func<PODetailDTO, object> func = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    func = e => e.sale_price;
                    break;
                case "sale_total":
                    func = e => e.sale_total;
                    break;
                case "send_qty":
                    func = e => e.send_qty;
                    break;
                case "stock_type":
                    func = e => e.stock_type;
                    break;
                case "item_barcode":
                    func = e => e.item_barcode;
                    break;
                case "produce_date":
                    func = e => e.produce_date;
                    break;
                case "place_no":
                    func = e => e.place_no;
                    break;
                case "place_name":
                    func = e => e.place_name;
                    break;
                case "package_ratio":
                    func = e => e.package_ratio;
                    break;
                case "item_clsname":
                    func = e => e.item_clsname;
                    break;
                case "stock_qty":
                    func = e => e.stock_qty;
                    break;
            }
            return func;
        }
    }
}
