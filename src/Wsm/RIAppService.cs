/*
 * Implements the wholesale sheet service for sheets whose master rows carry trans_no 'RI',
 * supplying the pricing, amount, query and import hooks of the generic wholesale base class.
 * Before a new or edited sheet is saved, each line's sub_amt is checked against valid_price ×
 * real_qty and replaced by the rounded product when it drifts. Item lookups are filled with base,
 * sale and average-cost prices, and line DTOs are recomputed from price, quantity and an optional
 * fixed amount. SQL text builders load a sheet's detail rows and the items for an import, and
 * GetImportParams supplies the @p_ parameters those import scripts declare. CompletePriceInfo also
 * stores the caller's branch in the shared _curBranchNo field.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using EVMETOR.ESHOP5.Domain.Core;
using System.Text;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService : WholesaleBusinessAppService<RIMasterDTO, RIDetailDTO, RIOrderDTO, RIItemDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Created at field initialisation for every service instance, separately from the services
        /// built in the constructor.
        /// </summary>
        SOAppService _soAppSrv = new SOAppService();
        ISSSetting _ssSetSrv;
        IOperGrantService _grantSrv;
        EVMETOR.ESHOP5.Infrastructure.Cache.ICache _cache;

        /// <summary>
        /// Holds the branch number passed to the most recent CompletePriceInfo call on this
        /// instance; it stays null until that method has run once.
        /// </summary>
        string _curBranchNo = null;

        /// <summary>
        /// The base class receives an RIValidator. The constructor then builds its own settings,
        /// sheet-number, grant and cache service objects with new; none of them is passed in from
        /// outside.
        /// </summary>
        public RIAppService() : base(new RIValidator())
        {
            _ssSetSrv = new SSSetting();
            _sheetNoSrv = new SheetNoService();
            _grantSrv = new OperGrantService();
            _cache = new EVMETOR.ESHOP5.Infrastructure.Cache.Cache();
        }

        /// <summary>
        /// 自动批发才判断批发参数-不计算价格
        /// </summary>
        public bool IgnoreItemBatch
        {
            // Reads the setting through ISSSetting on every access; the property keeps no value of
            // its own.
            get { return _ssSetSrv.IgnoreItemBatch(); }
        }

        /// <summary>
        /// Brings each line's sub_amt into line with its price before the base save logic runs, so
        /// the stored amount and the stored price agree.
        /// </summary>
        protected override void BeforeNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var e in details)
            {
                // With automatic pricing off, sub_amt is always overwritten with price × quantity,
                // and missing values count as 0. With automatic pricing on, the amount already on
                // the line is kept and only the tolerance check below can change it.
                if (!AutoCalcPrice) e.sub_amt = e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault();

                // Lines with a zero, negative or missing price skip the check and keep whatever
                // sub_amt they carry.
                if (e.valid_price.GetValueOrDefault() > 0)
                {
                    var diffAmt = e.sub_amt.GetValueOrDefault() - e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault();
                    // The allowed drift grows with the quantity: 10 units allow 0.0005. For a
                    // negative quantity the limit is negative, so the test below always passes and
                    // sub_amt is always rewritten. For a zero quantity any non-zero sub_amt is
                    // reset to 0.
                    var maxAmt = e.real_qty.GetValueOrDefault() * (Decimal)0.00005;
                    // Example: price 2.5, quantity 10, sub_amt 25.01 gives a difference of 0.01,
                    // which is above 0.0005, so sub_amt becomes 25.0000. A sub_amt of 25.0003
                    // stays as it is.
                    if (System.Math.Abs(diffAmt) > maxAmt)
                    {
                        //无法精确计算，影响数据分析，统一成一个价格
                        e.sub_amt = Decimal.Round(e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            // Runs after the amounts are fixed, so any base-class logic that reads sub_amt sees
            // the corrected values.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Runs the same amount reconciliation as BeforeNewSave on the full line list and on the
        /// added and updated lists. The deleted lines are passed on unchanged.
        /// </summary>
        protected override void BeforeUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details,
            List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails,
            string operId, string branchNo)
        {
            // Replacing a null added or updated list with an empty one keeps the loops below from
            // throwing, and the base method then receives non-null lists.
            if (addedDetails == null)
            {
                addedDetails = new List<t_wm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_wm_sheet_detail>();
            }
            // The same sub_amt rule is applied in three loops. Details that are also present in
            // the added or updated lists are checked again, which gives the same result a second
            // time.
            foreach (var e in details)
            {
                if (!AutoCalcPrice) e.sub_amt = e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault();

                if (e.valid_price.GetValueOrDefault() > 0)
                {
                    var diffAmt = e.sub_amt.GetValueOrDefault() - e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault();
                    var maxAmt = e.real_qty.GetValueOrDefault() * (Decimal)0.00005;
                    if (System.Math.Abs(diffAmt) > maxAmt)
                    {
                        //无法精确计算，影响数据分析，统一成一个价格
                        e.sub_amt = Decimal.Round(e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            foreach (var e in addedDetails)
            {
                if (!AutoCalcPrice) e.sub_amt = e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault();

                if (e.valid_price.GetValueOrDefault() > 0)
                {
                    var diffAmt = e.sub_amt.GetValueOrDefault() - e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault();
                    var maxAmt = e.real_qty.GetValueOrDefault() * (Decimal)0.00005;
                    if (System.Math.Abs(diffAmt) > maxAmt)
                    {
                        //无法精确计算，影响数据分析，统一成一个价格
                        e.sub_amt = Decimal.Round(e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            foreach (var e in updatedDetails)
            {
                if (!AutoCalcPrice) e.sub_amt = e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault();

                if (e.valid_price.GetValueOrDefault() > 0)
                {
                    var diffAmt = e.sub_amt.GetValueOrDefault() - e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault();
                    var maxAmt = e.real_qty.GetValueOrDefault() * (Decimal)0.00005;
                    if (System.Math.Abs(diffAmt) > maxAmt)
                    {
                        //无法精确计算，影响数据分析，统一成一个价格
                        e.sub_amt = Decimal.Round(e.valid_price.GetValueOrDefault() * e.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                    }
                }
            }
            // Receives the possibly replaced empty lists rather than the caller's nulls.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item-entry, select, scan and import queries all use CreateBaseWhereExpr, which
            // returns an empty list, so this service adds no item filters of its own.
            var exprLst = CreateBaseWhereExpr(dicQueryParams);
            return exprLst;
        }

        /// <summary>
        /// Fills the base, sale and average-cost prices for a single item at the given stock
        /// location. Each lookup is made for one item number, and only its first result is used.
        /// When a lookup returns nothing, the matching field keeps the value it already had.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The indexer throws if queryParams has no "supplyNo" key, and the cast fails if the
            // value is not a string, so callers must always supply this entry.
            string supplyNo = (string)queryParams["supplyNo"];
            var priceLst = GetBasePrice(stockNo, supplyNo, new List<string>() { item.item_no });
            var salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            var costPriceLst = GetAvgCost(new List<string>() { item.item_no }, stockNo);

            if (priceLst.Any()) item.base_price = priceLst.First().price;
            if (salePriceLst.Any()) item.sale_price = salePriceLst.First().price;
            if (costPriceLst.Any()) item.avg_cost = costPriceLst.First().price;

            // Records the branch after the prices are set; it is the only place where this
            // instance's _curBranchNo changes.
            this._curBranchNo = curBranchNo;
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var exprLst = CreateBaseWhereExpr(dicQueryParams);
            return exprLst;
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var exprLst = CreateBaseWhereExpr(dicQueryParams);
            return exprLst;
        }

        /// <summary>
        /// Recomputes a sheet line from its price, quantity and an optional fixed amount, then sets
        /// com_price. When a fixed amount is used, the amount stays fixed and the missing factor is
        /// derived from it.
        /// </summary>
        protected override void FreshDeatil(RIDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // This default is replaced in both branches below. It only matters because later
            // branches read sub_amt.
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            // The fixed amount is used only when bFreshItem is set and decFreshAmt is a positive
            // value. A zero, negative or null amount falls through to the plain price × quantity
            // path.
            if (bFreshItem && decFreshAmt.GetValueOrDefault() > 0 && decFreshAmt.HasValue)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    // Weight mode keeps the quantity and derives the price. Example: amount 12.6
                    // and quantity 1.8 give a price of 7. A quantity of 0 gives a price of 0, and
                    // a null quantity gives a null price.
                    d.valid_price = d.real_qty.GetValueOrDefault() != 0 || !d.real_qty.HasValue ? (d.sub_amt == null || (Decimal?)d.real_qty == null ? (Decimal?)null : d.sub_amt.GetValueOrDefault() / d.real_qty.GetValueOrDefault()) : (Decimal?)0;
                }
                else
                {
                    // Otherwise the price is kept and the quantity is derived. Example: amount 30
                    // and price 2.5 give a quantity of 12. A price of 0 gives a quantity of 0, and
                    // a null price gives a null quantity.
                    d.real_qty = d.valid_price.GetValueOrDefault() != 0 || !d.valid_price.HasValue ? (d.sub_amt == null || (Decimal?)d.valid_price == null ? (Decimal?)null : d.sub_amt.GetValueOrDefault() / d.valid_price.GetValueOrDefault()) : (Decimal?)0;
                }
            }
            else
            {
                // Unlike the first line of the method, this sets sub_amt to null when either
                // quantity or price is null, instead of treating the missing value as 0.
                d.sub_amt = d.real_qty == null || (Decimal?)d.valid_price == null ? (Decimal?)null : d.real_qty.GetValueOrDefault() * d.valid_price.GetValueOrDefault();
            }
            // com_price is the per-pack price: price 3 with spec 12 gives 36. A missing spec
            // counts as 1, and a missing price counts as 0.
            d.com_price =  d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }

        /// <summary>
        /// Uses the same steps as FreshDeatil, applied to the item DTO used when an item is picked,
        /// so both DTO types derive sub_amt, price or quantity, and com_price the same way.
        /// </summary>
        protected override void FreshItem(RIItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = d.valid_price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            if (bFreshItem && decFreshAmt.GetValueOrDefault() > 0 && decFreshAmt.HasValue)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = d.real_qty.GetValueOrDefault() != 0 || !d.real_qty.HasValue ? (d.sub_amt == null || (Decimal?)d.real_qty == null ? (Decimal?)null : d.sub_amt.GetValueOrDefault() / d.real_qty.GetValueOrDefault()) : (Decimal?)0;
                }
                else
                {
                    d.real_qty = d.valid_price.GetValueOrDefault() != 0 || !d.valid_price.HasValue ? (d.sub_amt == null || (Decimal?)d.valid_price == null ? (Decimal?)null : d.sub_amt.GetValueOrDefault() / d.valid_price.GetValueOrDefault()) : (Decimal?)0;
                }
            }
            else
            {
                d.sub_amt = d.real_qty == null || (Decimal?)d.valid_price == null ? (Decimal?)null : d.real_qty.GetValueOrDefault() * d.valid_price.GetValueOrDefault();
            }
            d.com_price = d.valid_price.GetValueOrDefault(0) * d.spec.GetValueOrDefault(1);
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var exprLst = CreateBaseWhereExpr(dicQueryParams);
            return exprLst;
        }


        /// <summary>
        /// Always returns exactly one footer row labelled in item_no. It sums ten quantity and
        /// amount columns over all details, with nulls counted as 0.
        /// </summary>
        public override List<RIDetailDTO> GetFooterDTO(List<RIDetailDTO> details)
        {
            var rets = new List<RIDetailDTO>();
            // For a null or empty list, the code below adds a row that carries only the label and
            // leaves every total unset, not zero.
            if (details != null && details.Count > 0)
            {
                decimal largeQtyTotal = 0;
                decimal realQtyTotal = 0;
                decimal sendQtyTotal = 0;
                decimal totalQtyTotal = 0;
                decimal subAmtTotal = 0;
                decimal saleAmtTotal = 0;
                decimal taxAmtTotal = 0;
                decimal orgiAmtTotal = 0;
                decimal sendAmtTotal = 0;
                decimal notTaxAmt = 0;
                foreach (var d in details)
                {
                    largeQtyTotal += d.large_qty.GetValueOrDefault(0);
                    realQtyTotal += d.real_qty.GetValueOrDefault(0);
                    sendQtyTotal += d.send_qty.GetValueOrDefault(0);
                    totalQtyTotal += d.total_qty.GetValueOrDefault(0);
                    subAmtTotal += d.sub_amt.GetValueOrDefault(0);
                    saleAmtTotal += d.sale_amt.GetValueOrDefault(0);
                    taxAmtTotal += d.tax_amt.GetValueOrDefault(0);
                    orgiAmtTotal += d.orgi_amt.GetValueOrDefault(0);
                    sendAmtTotal += d.send_amt.GetValueOrDefault(0);
                    notTaxAmt += d.not_tax_amt.GetValueOrDefault(0);
                }
                RIDetailDTO retDetail = new RIDetailDTO();
                retDetail.item_no = "合计";
                retDetail.large_qty = largeQtyTotal;
                retDetail.real_qty = realQtyTotal;
                retDetail.send_qty = sendQtyTotal;
                retDetail.total_qty = totalQtyTotal;
                retDetail.sub_amt = subAmtTotal;
                retDetail.sale_amt = saleAmtTotal;
                retDetail.tax_amt = taxAmtTotal;
                retDetail.orgi_amt = orgiAmtTotal;
                retDetail.send_amt = sendAmtTotal;
                retDetail.not_tax_amt = notTaxAmt;

                rets.Add(retDetail);
            }
            // Reached only when no summed row was added, which guarantees the caller always gets a
            // single row to bind.
            if (rets.Count == 0)
            {
                RIDetailDTO retDetail = new RIDetailDTO();
                retDetail.item_no = "合计";
                rets.Add(retDetail);
            }
            return rets;
        }
















        /// <summary>
        /// Exposes the base price lookup for a list of items, using branchNo as the location. Like
        /// CompletePriceInfo, it requires a string "supplyNo" entry in queryParams.
        /// </summary>
        public List<PriceDTO> GetValidBasePrice(string branchNo, Dictionary<string, Object> queryParams, List<string> itemNos)
        {
            string supplyNo = (string)queryParams["supplyNo"];
            var priceLst = base.GetBasePrice(branchNo, supplyNo, itemNos);
            return priceLst;
        }



        

        /// <summary>
        /// Returns a new, empty expression list each time, so every query hook that uses it applies
        /// no extra conditions.
        /// </summary>
        private List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var exprLst = new List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>>();
            return exprLst;
        }

        /// <summary>
        /// 修改物流信息
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public SOExpressDTO EditSheetExpress(SOExpressDTO entity, ref string err)
        {
            // Each check stops at the first failure: it returns null and puts one message in err.
            // Only a positive Id together with a non-blank company name and number reaches the
            // update.
            if (entity.Id < 1)
            {
                err = "信息不存在";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressName))
            {
                err = "物流公司必填";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressNo))
            {
                err = "物流单号必填";
                return null;
            }

            var newEntity = ConvertSOExpressDTO(entity);
            // Only these three columns are written. Any other value on the converted entity is not
            // saved by this update.
            var properties = new List<System.Linq.Expressions.Expression<Func<t_wm_express, object>>>();
            properties.Add((e) => e.express_name);
            properties.Add((e) => e.express_no);
            properties.Add((e) => e.memo);


            // UpdateProperties only marks the listed columns; nothing reaches the database until
            // the following Save.
            this.Repository.UpdateProperties(newEntity, properties);
            this.Repository.Save();

            // Returns the caller's DTO as passed in, not the converted entity, so it holds exactly
            // the values that were submitted.
            return entity;
        }




        /// <summary>
        /// 取商品详细信息
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        private RIItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId,
                                   string curBranchNo,RIItemDTO itemDTO,String discount,bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            //首先处理价格相关信息
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);

            //然后填充商品属性名称
            CompleteProCodeName_new(itemDTO);
            
            //处理折扣比例，允许为0值，正由于这样，所以判断空值只能用是否为空的方式进行判断
            if (!string.IsNullOrEmpty(discount))
            {
                // An empty or null discount leaves num1 untouched, while "0" is accepted and later
                // gives a valid price of 0. Text that is not a number makes Convert.ToDecimal
                // throw a FormatException.
                itemDTO.num1 = Convert.ToDecimal(discount);
            }

            //信息装换
            itemDTO = Convert2ItemDTO_New(itemDTO);

            // In weight mode the fixed quantity must be set before FreshItem runs, because
            // FreshItem divides the amount by this quantity to get the price. With an amount of 0,
            // FreshItem instead multiplies this quantity by the price.
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty =  decFreshQty;
            }

            //刷新一下相关信息
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            //进行价格的刷新
            RefreshItemDTO(itemDTO);

            // Returns the new DTO built by Convert2ItemDTO_New, not the instance the caller passed
            // in. Changes made before that conversion survive only in the fields it copies.
            return itemDTO;
        }



        
        /// <summary>
        /// Builds a new item DTO from selected fields of the source. Fields that are not copied,
        /// including num1, are left unset on the result.
        /// </summary>
        private RIItemDTO Convert2ItemDTO_New(RIItemDTO item)
        {
            var rep = new EvmetorRepository();
            
            var dto = new RIItemDTO();
            dto.item_no = item.item_no;
            dto.item_name = item.item_name;
            dto.item_subno = item.item_subno;
            dto.item_rem = item.item_rem;
            dto.unit_no = item.unit_no;
            dto.item_size = item.item_size;
            // Several fields change name here: spec comes from purchase_spec, tax from sale_tax
            // and cost_price from avg_cost.
            dto.spec = item.purchase_spec;
            dto.base_price = item.base_price;
            dto.tax = item.sale_tax;
            dto.sale_price = item.sale_price;

            dto.pro_code1 = item.pro_code1;
            dto.pro_code2 = item.pro_code2;
            dto.pro_code3 = item.pro_code3;
            dto.pro_code4 = item.pro_code4;
            dto.pro_code5 = item.pro_code5;
            dto.pro_code6 = item.pro_code6;
            dto.pro_code7 = item.pro_code7;
            dto.pro_code8 = item.pro_code8;
            dto.pro_code9 = item.pro_code9;
            dto.stock_type = item.stock_type;
            dto.stock_qty = item.stock_qty;
            dto.item_clsno = item.item_clsno;
            dto.item_brand = item.item_brand;
            dto.cost_price = item.avg_cost;
            dto.main_supcust = item.main_supcust;
            dto.valid_days = item.valid_days;
            dto.place_no = item.place_no;
            dto.place_name = item.place_name;
            dto.price = item.price;
            // valid_price is the base price multiplied by the discount held in num1. Example: base
            // 10 with num1 0.9 gives 9. A null num1 keeps the base price, and a null base price
            // gives null.
            dto.vip_price = item.vip_price; dto.valid_price = item.num1 == null ? item.base_price : (item.base_price == null || (Decimal?)item.num1 == null ? (Decimal?)null : item.base_price.GetValueOrDefault() * item.num1.GetValueOrDefault());
            dto.item_clsname = item.item_clsname;
            dto.item_brandname = item.item_brandname;
            dto.package_ratio = item.package_ratio;
            dto.box_conn_qty = item.box_conn_qty;
            return dto;
        }



        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            //判断项次是否为空
            int? detail_count = this.Repository.QueryReadUncommitted<int?>("select count(1) as cnt from t_wm_sheet_detail_origin where sheet_no = @sheet_no;",
                new SqlParameter[] { new SqlParameter("@sheet_no", SqlDbType.VarChar, 20) { Value = sheetNo ?? "" } }).FirstOrDefault();
            
            // With a branch, each detail row gets the lowest place_no among that item's stock
            // targets at the branch whose location has status '0'. Without a branch, the place
            // columns come back empty.
            StringBuilder sb_place = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(branchNo))
            {
                sb_place.Append(@"select flow_id, item_no,place.place_no,place.place_name from t_bd_item_place as place 
							inner join (
								select 
									dt.flow_id, tg.item_no, min(tg.place_no) as place_no   
								from dt 
								inner join t_im_stock_target as tg on tg.branch_no = dt.branch_no and tg.item_no = dt.item_no 
								inner join t_bd_item_place as place on place.branch_no = tg.branch_no and place.place_no = tg.place_no 
								where 1=1 and place.branch_no = @p_branch_no and place.[status] = '0'
								group by tg.item_no,dt.flow_id  
							) as a on a.place_no = place.place_no and place.branch_no = @p_branch_no 
						");
            }
            else
            {
                sb_place.Append(@"select 
								dt.flow_id, dt.item_no, '' as place_no ,'' as place_name   
							from dt 
						");
            }

            //dt
            string sqlDT = "from t_wm_sheet_detail_origin as dt ";
            // The count query always returns one row, so detail_count is a number. When the origin
            // table has no lines for this sheet, the current detail table is read instead.
            if (detail_count == 0)
            {
                //用现存的
                sqlDT = "from t_wm_sheet_detail as dt ";
            }

            // orderBy is inserted inside row_number() over(...), so it must be a complete clause
            // such as "order by flow_id". The final select sorts by that row number.
            StringBuilder sb = new StringBuilder();
            // The derived columns follow these formulas. tax_amt is sub_amt × tax / (1 + tax), so
            // 113 at tax 0.13 gives 13. avg_rate is (sale_total − sub_amt) / sale_total, so 200
            // and 150 give 0.25. total_qty is real_qty + send_qty. The ratio columns return 0 when
            // the divisor is 0.
            sb.Append(@"declare @sheet_no varchar(20), @pageIndex int, @pageSize int;
					declare @start_id int, @end_id int;
					select @sheet_no = @p_sheet_no, @pageIndex = @p_pageIndex, @pageSize = @p_pageSize  
					select @start_id = ((case when @pageIndex <= 0 then 0 else @pageIndex-1 end) * @pageSize)+1, @end_id = (case when @pageIndex <= 0 then 1 else @pageIndex end) * @pageSize 
					;with dt as
					(
						select 
							mt.branch_no, mt.sheet_no,
							flow_id, item_no, orgi_price, valid_price, order_qty, real_qty, large_qty, sub_amt, tax, cost_price, 
							send_qty, sale_price, dt.memo, dt.num1, come_num, memo1, memo2, row_id, item_barcode, produce_date, dt.valid_date
						" + sqlDT + @"
						inner join t_wm_sheet_master as mt on mt.sheet_no = dt.sheet_no 
						where mt.trans_no = 'RI' and mt.sheet_no = @sheet_no 
					),
					item as (
						select dt.flow_id, item.item_no, item.item_subno, item.item_englishname, item.item_name, item.unit_no, item.item_size, 
						item.item_clsno, item.item_brand, cls.item_clsname, brand.item_brandname, item.purchase_spec, item.package_ratio, item.price,
						item.product_area, item.combine_sta, item.box_conn_qty, item.stock_type, item.valid_days, item.item_rem, item.item_supcust,
						item.pro_code1,item.pro_code2,item.pro_code3,item.pro_code4,item.pro_code5,item.pro_code6,item.pro_code7,item.pro_code8,item.pro_code9,
						item.vip_price,item.main_supcust,item.base_price,item.not_sale_days       
						from dt 
						inner join t_bd_item_info as item on dt.item_no = item.item_no 
						left join t_bd_item_cls as cls on cls.item_clsno = item.item_clsno 
						left join t_bd_item_brand as brand on brand.item_brand = item.item_brand 
					),
					tg as (
						" + sb_place.ToString() + @"
					),
					st as (
						select dt.flow_id, stock_qty as stock_qty, avg_cost, st.item_no 
						from dt 
						inner join t_im_branch_stock as st on st.branch_no = dt.branch_no and st.item_no = dt.item_no 
					),
					[result] as ( 
						select 		
							item_no = dt.item_no, row_id, dt.flow_id,  
							item_subno,item_rem,item_supcust,sheet_no,
							item_englishname=isnull(item_englishname,''),
							item_name=isnull(item_name,''),not_sale_days=isnull(item.not_sale_days,'0'),
							unit_no=isnull(unit_no,''),
							item_size=isnull(item_size,''),
							item_clsno=isnull(item_clsno,''),
							item_clsname=isnull(item_clsname,''),
							item_brand=isnull(item_brand,''),
							item_brandname=isnull(item_brandname,''),
							main_supcust=isnull(main_supcust,''),
							purchase_spec=isnull(purchase_spec,1),
							large_qty=isnull(dt.large_qty,0.00),
							real_qty=isnull(dt.real_qty,0.00),
							package_ratio=isnull(package_ratio,0),
							send_qty=isnull(send_qty,0.00),
							tax=isnull(dt.tax,0.00),num1=isnull(dt.num1,0.00),
							valid_price=isnull(dt.valid_price,0.00),
							memo=isnull(memo,''),base_price=isnull(item.price,0.00),
							sub_amt=isnull(sub_amt,0.00),price=isnull(item.price,0.00),
							sale_price=isnull(sale_price,0.00),cost_price=isnull(st.avg_cost,0.00),
							sale_total=isnull(dt.sale_price,0.00) * isnull(dt.real_qty,0.00),
							tax_amt = ( isnull(dt.sub_amt,0.00) * isnull(dt.tax,0.00) / (1+isnull(dt.tax,0.00)) ),
							place_no = isnull(tg.place_no,''),vip_price=isnull(item.vip_price,0.00),
							place_name = isnull(tg.place_name,''),orgi_price=isnull(dt.orgi_price,0.00),
							product_area = isnull(product_area,''),item_price=isnull(item.base_price,0.00),
							stock_qty=isnull(st.stock_qty,0.00),
							combine_sta=isnull(combine_sta,'0'),
							box_conn_qty=isnull(box_conn_qty,'1'),
							produce_date=dt.produce_date,valid_date=dt.valid_date,
							item_barcode=isnull(dt.item_barcode,''),stock_type=isnull(item.stock_type,'0'),
							valid_days=isnull(item.valid_days,'0'),
							pro_code1=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=item.pro_code1),''),
							pro_code2=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=item.pro_code2),''),
							pro_code3=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=item.pro_code3),''),
							pro_code4=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=item.pro_code4),''),
							pro_code5=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=item.pro_code5),''),
							pro_code6=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=item.pro_code6),''),
							pro_code7=isnull(item.pro_code7,''),
							pro_code8=isnull(item.pro_code8,''),
							pro_code9=isnull(item.pro_code9,'') 
						from dt 
						inner join item on item.item_no = dt.item_no and item.flow_id = dt.flow_id 
						left join tg on tg.item_no = dt.item_no and tg.flow_id = dt.flow_id 
						left join st on st.item_no = dt.item_no and st.flow_id = dt.flow_id 
					),
					sort as (
						select row_number() over( " + orderBy + @" ) as id,rs.flow_id  
						from result as rs 
					) 
					select 
					rs.flow_id,sort.id,sheet_no,rs.item_no, row_id, item_clsno,item_brand,main_supcust,
					item_subno,item_englishname,item_name,unit_no,item_size,item_clsname,item_brandname,
					spec=purchase_spec,item_rem,item_supcust,purchase_spec=purchase_spec,
					large_qty,real_qty,package_ratio,send_qty,vip_price,item_price,not_sale_days,
					tax,price,memo,sub_amt,sale_price,base_price,rs.num1,total_qty=rs.real_qty + rs.send_qty,
					sale_total,tax_amt,place_no,place_name,sale_amt=(rs.real_qty + rs.send_qty) * rs.sale_price,
					product_area,stock_qty,cost_price,cost_amt=cost_price*real_qty,not_tax_amt=0.00,
					retail_price = (case when sale_price = 0 then 0 else (valid_price / sale_price) end),
					combine_sta,box_conn_qty,valid_price,orgi_price,orgi_amt=(real_qty + send_qty) * orgi_price,
					produce_date,valid_date,item_barcode,stock_type,valid_days,com_price=valid_price * purchase_spec,
					orgi_large_qty=0.00,orgi_real_qty=0.00,presell_qty=0.00,orgi_send_qty=0.00,preStock_Qty=0.00,
					send_amt=send_qty * price,untaxed_income=sub_amt / (1+tax),difference_price=sale_total - sub_amt,
					avg_rate= case when sale_total = 0 then 0 else ((sale_total - sub_amt) / sale_total) end,
					pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,pro_code7,pro_code8,pro_code9  
					from [result] as rs inner join sort on sort.flow_id = rs.flow_id 
					where 1=1  order by id asc 
					");

            // The returned text still contains the @p_ parameter names; values are bound by the
            // code that runs it.
            return sb.ToString();
        }
        /// <summary>
        /// 刷新导入的价格信息
        /// </summary>
        protected void RefreshImportPrice(RIDetailDTO detDTO, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Wraps the single line in a list so that the list overload of CompletePriceInfo can
            // be used. Prices are looked up with stockNo as the location.
            var details = new List<RIDetailDTO>() { detDTO };
            //首先处理价格相关信息
            this.CompletePriceInfo(details, stockNo, queryParams, curOperId, curBranchNo);
            detDTO = details[0];
        }

        protected override void GetImportItemBefore(Dictionary<string, object> dicQueryParams, RIDetailDTO detDTO, string currentOperId, string currentBranchNo)
        {
            // The system value "SO_import_price" is read with a default of "0". Prices are
            // refreshed only when it is exactly "1", and otherwise the values from the import
            // query remain.
            var isLocateBranchPriceFromSetting = this._sysSetSrv.GetSystemValByVarId("SO_import_price", "0", true) == "1";
            // A missing "branchNo" key gives an empty location string rather than an exception.
            var branchNo = dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "";
            if (isLocateBranchPriceFromSetting)
            {
                RefreshImportPrice(detDTO, branchNo, dicQueryParams, currentOperId, currentBranchNo);
            }
        }
        protected override void GetImportItemBefore(Dictionary<string, object> dicQueryParams, RIDetailDTO detDTO, string currentOperId, string currentBranchNo, List<t_im_barcode_stock> lst)
        {
            var isLocateBranchPriceFromSetting = this._sysSetSrv.GetSystemValByVarId("SO_import_price", "0", true) == "1";
            var branchNo = dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "";
            if (isLocateBranchPriceFromSetting)
            {
                RefreshImportPrice(detDTO, branchNo, dicQueryParams, currentOperId, currentBranchNo);
            }
            // Only lines whose stock_type is "P" get barcode-level data. lst must not be null,
            // because Where throws on a null source.
            if (detDTO.stock_type == "P")
            {
                // Item numbers are compared after trimming on both sides. Among matching barcode
                // stock rows, the one with the latest valid_date is taken; with no match, the line
                // keeps its barcode and dates.
                var temp_item_barcode_stocks = lst.Where(t => t.item_no.Trim() == detDTO.item_no.Trim()).OrderByDescending(t => t.valid_date).ToList();
                if (temp_item_barcode_stocks.Count > 0)
                {
                    detDTO.item_barcode = temp_item_barcode_stocks[0].item_barcode;
                    detDTO.produce_date = temp_item_barcode_stocks[0].produce_date;
                    detDTO.valid_date = temp_item_barcode_stocks[0].valid_date;
                }
            }
        }

        protected override void GetImportAfter(Dictionary<string, object> dicQueryParams, List<ImportColumnMap> columnMaps, List<RIDetailDTO> ret)
        {
            if (ret != null && ret.Count > 0)
            {
                // valid_price is overwritten below only when no column map targets "valid_price",
                // so an imported price column always takes precedence.
                bool isValidPrice = columnMaps != null && columnMaps.Exists(m => m.dest == "valid_price");
                ret.ForEach(c =>
                {
                    // For stock_type "P", the three optional import columns move to pack_real_qty,
                    // real_qty and large_qty. Other lines use only the first two, as real_qty and
                    // large_qty.
                    if (c.stock_type == "P")
                    {
                        //只解决第一个条码，后面补充
                        c.pack_real_qty = c.optional_large_qty;
                        c.real_qty = c.optional_packqty;
                        c.large_qty = c.price_or_packqty;
                        if (!isValidPrice)
                        {
                            c.valid_price = c.sale_price;
                        }
                    }
                    else
                    {
                        c.real_qty = c.optional_large_qty;
                        c.large_qty = c.optional_packqty;
                    }
                });
            }
        }

        protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            // Reads the caller's context from dicQueryParams. A missing key falls back to an empty
            // branch, trade type "0" or header "0000". Boolean.Parse throws if a flag value is
            // present but is not "true" or "false".
            var branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            var tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            bool isBranchLeague = (dicQueryParams.ContainsKey("IsBranchLeague") ? Boolean.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false);
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? Boolean.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            var currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            var requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            StringBuilder sb = new StringBuilder();
            StringBuilder sb_item_no = new StringBuilder();
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                // Doubling each single quote keeps a quote inside an item number from ending the
                // SQL literal. Example: A1 and B'2 become 'A1', 'B''2'. A null entry is formatted
                // as ''.
                var itemNo = lstItemNo[i] == null ? null : lstItemNo[i].Replace("'", "''");
                if (i == 0)
                {
                    sb_item_no.Append(string.Format("'{0}'", itemNo));
                }
                else
                {
                    sb_item_no.Append(string.Format(", '{0}' ", itemNo));
                }
            }

            StringBuilder sb_place = new StringBuilder();
            // With a non-empty requirePlace, each item gets the lowest active location at
            // @branch_no. Otherwise a single placeholder row with an empty item number is used,
            // and it matches no item with a non-empty number.
            if (!string.IsNullOrEmpty(requirePlace))
            {
                sb_place.Append(@"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
							inner join (
								select 
									item_no, min(tg.place_no) as place_no   
								from t_im_stock_target as tg
								inner join t_bd_item_place as place on place.branch_no = tg.branch_no and place.place_no = tg.place_no 
								where tg.branch_no = @branch_no and place.[status] = '0'
								group by item_no 
							) as a on a.place_no = place.place_no and place.branch_no = @branch_no 
						");
            }
            else
            {
                sb_place.Append(@"select 
								-1 as flow_id, '' as item_no, '' as place_no ,'' as place_name   
						");
            }


            // By default the tax comes from the item's purchase_tax. When tax display is on, it is
            // computed by fn_get_item_tax for the branch and today's date, and still receives the
            // item's purchase and sale tax rates.
            string tax = "tax = isnull(item.purchase_tax,0.00),";
            // 允许跨店进/出商品 按照跨店进的商品的税率计算sub_amt
            if (base.SysSettingSrv.TaxShow())
            {
                tax ="tax = dbo.fn_get_item_tax(item.item_no,@branch_no,@date,'1',item.purchase_tax,item.sale_tax),";
            }

            // @sbranch is varchar(4), so it keeps only the first four characters of @branch_no.
            // Branch info and branch prices are therefore matched on that prefix, while branch
            // stock uses the full number. Branch prices override the item prices. Without a branch
            // price row, branches with trade_type '8' get 0.
            sb.Append(@"declare 
						@branch_no varchar(8), @sbranch varchar(4), @date varchar(10), @oper_id varchar(4)  
						select @branch_no = @p_branch_no, @date = @p_date, @oper_id = @p_oper_id   
						select @sbranch = @branch_no;						
						
						declare @trade_type char(1),@branch_header varchar(4), @gbranch_no varchar(4) 
						select @trade_type = @p_tradeType, @branch_header = @p_branchHeader, @gbranch_no = @p_currentBranchNo;

						select sheet_no='',
							item_no=item.item_no,row_id=-1.00,flow_id=-1.00,
							item_subno,item_rem,item_supcust,
							item_englishname=isnull(item_englishname,''),
							item_name, unit_no,
							item_size,main_supcust,
							item_clsno = cls.item_clsno, item_clsname = cls.item_clsname,
							item_brand = brand.item_brand, item_brandname = brand.item_brandname,
							purchase_spec = isnull(item.purchase_spec,0.00),spec = isnull(item.purchase_spec,0.00),
							large_qty=0.00,vip_price=isnull(item.vip_price,0.00),
							real_qty=0.00,sale_amt=0.00,num1=1.00,orgi_amt=0.00,
							package_ratio = isnull(item.package_ratio, 0),
							send_qty=0.00,item_price=item.price,com_price=isnull(item.base_price,0.00) * isnull(purchase_spec,0.00),
							not_tax_amt = 0.00,total_qty=0.00,orgi_price=isnull(item.base_price,0.00),
							po_large_qty=0.00,po_real_qty=0.00,po_price=0.00,po_send_qty=0.00,pf_price=0.00,
							" + tax + @"
							price = isnull( pc.price, case when branch.trade_type = '8' then 0 else item.price end) ,
							base_price = isnull( pc.base_price, case when branch.trade_type = '8' then 0 else item.base_price end) ,
							valid_price = isnull( pc.base_price, case when branch.trade_type = '8' then 0 else item.base_price end) ,
							memo = '',
							sub_amt=0.00,cost_price=isnull(st.avg_cost,0.00),
							sale_price =isnull( pc.sale_price, case when branch.trade_type = '8' then 0 else item.sale_price end) ,
							sale_total=0.00,
							tax_amt=0.00,cost_amt=0.00,
							place_no = isnull(tg.place_no,''),
							place_name = isnull(tg.place_name,''),
							product_area = isnull(item.product_area,''),
							stock_qty = (case when cst.stock_qty is null then isnull( st.stock_qty, 0.00) else cst.stock_qty end),
							combine_sta = isnull(item.combine_sta,'0'),
							box_conn_qty = isnull(item.box_conn_qty,'1'),
							avg_rate = 0.00,produce_date=null,valid_date=null,
							item_barcode='',stock_type=isnull(item.stock_type,'0'),
							valid_days=isnull(item.valid_days,'0'), 
							pro_code1=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=item.pro_code1),''),
							pro_code2=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=item.pro_code2),''),
							pro_code3=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=item.pro_code3),''),
							pro_code4=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=item.pro_code4),''),
							pro_code5=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=item.pro_code5),''),
							pro_code6=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=item.pro_code6),''),
							pro_code7=isnull(item.pro_code7,''),
							pro_code8=isnull(item.pro_code8,''),
							pro_code9=isnull(item.pro_code9,'')    
						from t_bd_item_info as item 
						inner join t_bd_item_cls as cls on cls.item_clsno = item.item_clsno 
						inner join t_bd_item_brand as brand on brand.item_brand = item.item_brand 
						inner join t_bd_branch_info as branch on branch.branch_no = @sbranch  
						left join 
						(
							" + sb_place.ToString() + @"
						) as tg on tg.item_no = item.item_no 
						left join 
						(
							select stock_qty as stock_qty, avg_cost, st.item_no 
							from t_im_branch_stock as st 
							where st.branch_no = @branch_no
						) as st on st.item_no = item.item_no 
						left join (
							select a.item_no, a.stock_qty 
							from (
								select 
								row_number() over(partition by cs.comb_item_no order by cs.item_no) as flag, cs.comb_item_no, cs.item_no, st.stock_qty as stock_qty 
								from t_bd_item_combsplit as cs 
								inner join t_bd_item_info as item on item.combine_sta = '4' and cs.comb_item_no = item.item_no 
								inner join t_im_branch_stock as st on st.branch_no = @branch_no and item.item_no = st.item_no 
							) as a where a.flag = 1 
						) as cst on cst.item_no = item.item_no 
						left join (
							select pc.item_no, pc.price, pc.base_price, pc.sale_price, pc.sale_flag  
							from t_pc_branch_price as pc 
							where pc.branch_no = @sbranch 
						) as pc on pc.item_no = item.item_no 
						where 1=1 ");
            // The clause starts from the false condition 1 = 2, so each match mode can add its
            // alternatives with "or". An item is included if any of the chosen columns matches the
            // quoted list.
            if (base.ImportChoose)
            {
                var primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                var importChooseFlag = this.GetImportChooseFlag(primaryKey);
                StringBuilder sb_ImportBy = new StringBuilder();
                sb_ImportBy.Append("and ( 1 = 2 ");
                // The flag is looked up from the integer "primaryKey" parameter, which defaults to
                // 0. Any flag not listed here matches on item_no only.
                switch (importChooseFlag)
                {
                    case ImportChooseFlag.ByItemno:
                        sb_ImportBy.AppendFormat(" or item.item_no in ({0}) ", sb_item_no.ToString());
                        break;
                    case ImportChooseFlag.ByItemSubNo:
                        sb_ImportBy.AppendFormat(" or item.item_subno in ({0}) ", sb_item_no.ToString());
                        break;
                    case ImportChooseFlag.ByItemnoOrItemSubNo:
                        sb_ImportBy.AppendFormat(" or item.item_no in ({0}) ", sb_item_no.ToString());
                        sb_ImportBy.AppendFormat(" or item.item_subno in ({0}) ", sb_item_no.ToString());
                        break;
                    case ImportChooseFlag.ByPlu:
                        sb_ImportBy.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sb_item_no.ToString());
                        break;
                    case ImportChooseFlag.ByItemNoOrPlu:
                        sb_ImportBy.AppendFormat(" or item.item_no in ({0}) ", sb_item_no.ToString());
                        sb_ImportBy.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sb_item_no.ToString());
                        break;
                    case ImportChooseFlag.ByItemSubNoOrPlu:
                        sb_ImportBy.AppendFormat(" or item.item_subno in ({0}) ", sb_item_no.ToString());
                        sb_ImportBy.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sb_item_no.ToString());
                        break;
                    case ImportChooseFlag.ByAll:
                        sb_ImportBy.AppendFormat(" or item.item_no in ({0}) ", sb_item_no.ToString());
                        sb_ImportBy.AppendFormat(" or item.item_subno in ({0}) ", sb_item_no.ToString());
                        sb_ImportBy.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where item.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sb_item_no.ToString());
                        break;
                    default:
                        sb_ImportBy.AppendFormat(" or item.item_no in ({0}) ", sb_item_no.ToString());
                        break;
                }
                sb_ImportBy.Append(" ) ");
                sb.Append(sb_ImportBy.ToString());
            }
            else
            {
                // Without import choice, items are matched only on item_no.
                sb.AppendFormat("and (item.item_no in ({0}))", sb_item_no.ToString());
            }

            #region 增加维度
            // The class and brand grant conditions are appended after the item filter, so they
            // further narrow the rows this operator may import.
            var grantByClass = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, tradeType,
                isAreaLogin, currentAreaNo);
            sb.Append(grantByClass);
            var grantByBrand = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, tradeType,
                    isAreaLogin, currentAreaNo);
            sb.Append(grantByBrand);
            #endregion
            return sb.ToString();
        }

        protected override List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            var branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            var tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            bool isBranchLeague = (dicQueryParams.ContainsKey("IsBranchLeague") ? Boolean.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false);
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? Boolean.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            var currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";

            // The parameter names must match the @p_ names declared at the top of the import
            // script. @p_date holds today's date as yyyy-MM-dd, which fits the varchar(10)
            // declared there.
            return new List<SqlParameter>() { 
                new SqlParameter("@p_tradeType",SqlDbType.VarChar,1){ Value = tradeType} ,
                new SqlParameter("@p_currentBranchNo",SqlDbType.VarChar,8){Value=currentBranchNo},            
                new SqlParameter("@p_branchHeader", SqlDbType.VarChar, 4) { Value = branchHeader },
                new SqlParameter("@p_branch_no", SqlDbType.VarChar, 8) { Value = branchNo },
                new SqlParameter("@p_date", SqlDbType.VarChar, 10) { Value = DateTime.Today.ToString("yyyy-MM-dd") },
                new SqlParameter("@p_oper_id", SqlDbType.VarChar, 4) { Value = currentOperId }
            };
        }

        /// <summary>
        /// Builds an empty table whose columns match the detail fields selected by the sheet-detail
        /// query, plus sheet_no. Columns added only by name hold strings.
        /// </summary>
        private DataTable GetUpdateDetailTable()
        {
            return new DataTable()
            {
                Columns = {
                    "flow_id",
                    "sheet_no",
                    "item_no",
                    "orgi_price",
                    "valid_price",
                    "order_qty",
                    "real_qty",
                    "large_qty",
                    "sub_amt",
                    "tax",
                    "cost_price",
                    "send_qty",
                    "sale_price",
                    "memo",
                    "num1",
                    "come_num",
                    "memo1",
                    "memo2",
                    "row_id",
                    "item_barcode",
                    "produce_date",
                    "valid_date"
                }
            };
        }

        /// <summary>
        /// 获取特价信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="branchNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="queryParams"></param>
        public override void GetSpecPriceForReferenceInfo(ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            try
            {
                SqlParameter[] para = new SqlParameter[]{
                    new SqlParameter("@item_no",SqlDbType.VarChar,20),
                    new SqlParameter("@branch_no",SqlDbType.VarChar,8)};
                para[0].Value = itemNo;
                // Only the first four characters of branchNo are passed. A branchNo shorter than
                // four characters makes Substring throw, and a null branchNo throws as well.
                para[1].Value = branchNo.Substring(0, 4);
                List<Decimal> pc = this.Repository.QueryReadUncommitted<Decimal>(@"select dbo.fn_get_spec_price(@item_no,@branch_no)", para);
                // fn_get_spec_price is read as a scalar. When no row comes back, spec_saleprice is
                // set to 0.
                obj.spec_saleprice = pc.Count > 0 ? pc[0] : 0;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #region 订单
        /// <summary>
        /// Builds a one-row footer for an order list that holds only the summed sheet_amt, with
        /// null amounts counted as 0.
        /// </summary>
        public List<RIOrderDTO> GetOrderFooterDTO(List<RIOrderDTO> orders)
        {
            var rets = new List<RIOrderDTO>();
            if (orders != null && orders.Count > 0)
            {
                decimal sheetAmtTotal = 0;
                foreach (var d in orders)
                {
                    sheetAmtTotal += d.sheet_amt.GetValueOrDefault(0);
                }
                RIOrderDTO retOrder = new RIOrderDTO();
                retOrder.sheet_no = "合计";
                retOrder.sheet_amt = sheetAmtTotal;

                rets.Add(retOrder);
            }
            // An empty or null order list still yields one row with the label and no amount, so
            // the caller always receives a single footer row.
            if (rets.Count == 0)
            {
                RIOrderDTO retOrder = new RIOrderDTO();
                retOrder.sheet_no = "合计";
                rets.Add(retOrder);
            }
            return rets;
        }
        #endregion

    }
}
