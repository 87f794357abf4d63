using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.Stm {
    public class PCAppService : BaseBusinessAppService<PCMasterDTO, PCDetailDTO, PCOrderDTO, PCItemDTO, t_pc_price_flow_master, t_pc_price_flow_detail> {

        private ICRSetting _crSetSrv;
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _grantSrv;
        private ISheetNoService _sheetNoSrv;
        bool isOrderProceDiff;
        
        public PCAppService():base(new PCValidator()) {
            _crSetSrv=new CRSetting();
            _sysSetSrv = new SysSettingService();
            _grantSrv = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
            // Reads the "pc_order_price_diff" system setting once, when the service is created.
            // Only the value "1" enables it, and later changes to the setting are not seen by this
            // instance.
            isOrderProceDiff = _sysSetSrv.GetSystemValByVarId("pc_order_price_diff","0",true).Equals("1");
        }
        public bool CRRepeatItemAllowed
        {
            get
            {
                return _crSetSrv.CRRepeatItemAllowed();
            }
        }

       
        #region 选择商品
        /// <summary>
        /// 根据不同的类型选择商品
        /// </summary>
        public virtual List<PCItemDTO> LoadSelectItems(string type, string id, string stockNo,
            Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize,out int total)
        {
            List<PCItemDTO> retLst = new List<PCItemDTO>();

            total = 0;

            IQueryable<InnerItemInfo> queryableItemInfo=null;

            // An unknown type leaves the query null and it is passed on as null to the distinct
            // step.
            switch (type)
            {
                case "cls":
                    queryableItemInfo = GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand":
                    queryableItemInfo = GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply":
                    queryableItemInfo = GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            // Items are deduplicated before counting, so total is the number of distinct items,
            // not the number of joined rows.
            var item2s = DistinctQueryableItems(queryableItemInfo);

            // The total is counted before paging, so it reports every matching item for the pager
            // and not just the current page.
            total = item2s.Count();

            var queryableRes = item2s;
            // Paging applies only when both pageIndex and pageSize are given. Otherwise every item
            // is returned without any ordering.
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex starts at 1. For example, pageIndex 3 with pageSize 20 skips 40 items
                // and takes the next 20, ordered by item_no so pages stay stable.
                queryableRes = item2s.OrderBy(i => i.item_no).Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }


            var items = Convert2ItemDTO(queryableRes).ToList();

            if (items != null && items.Count > 0)
            {
                retLst.AddRange(items);
            }

            return retLst;
        }

        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, dynamic> dicQueryParams,string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> queryableRes = null;

            // A missing "itemNo" key becomes an empty string, so the item number or name filter
            // gets an empty pattern.
            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");

            queryableRes = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo);

            queryableRes = GetValidQueryableItems(queryableRes);


            List<Expression<Func<InnerItemInfo, bool>>> whereExpLst = CreateSelectItemWhereExpr(dicQueryParams);

            // Every extra filter expression is added with Where, so the conditions are ANDed
            // together.
            if (whereExpLst != null && whereExpLst.Count > 0)
            {
                foreach (var whereExp in whereExpLst)
                {
                    queryableRes = queryableRes.Where(whereExp);
                }
            }

            return queryableRes;
        }

        /// <summary>
        /// Builds a predicate that is true when the named string property starts with any of the
        /// given values. TValue is expected to be string, because StartsWith(string) is looked up
        /// on string.
        /// </summary>
        public static Expression<Func<TElement, bool>> BuildContainsExpression<TElement, TValue>(
          Expression<Func<TElement, TValue>> valueSelector, string propertyName, IEnumerable<TValue> values)
        {
            var startsWithMethod=typeof(string).GetMethod("StartsWith", new[] { typeof(string) });

            var param = Expression.Parameter(typeof(TElement));
            // Each value becomes a StartsWith test on the named property, so a value matches as a
            // prefix, not as an exact value or a substring.
            var equals = values.Select(value => (Expression)Expression.Call(Expression.Property((Expression)param, typeof(TElement).GetProperty(propertyName)), startsWithMethod,Expression.Constant(value,typeof(TValue))));
            // The tests are joined with a non-short-circuit OR. An empty values sequence makes
            // Aggregate throw, so callers must pass at least one value.
            var body = equals.Aggregate<Expression>((accumulate, equal) => Expression.Or(accumulate, equal));
            return Expression.Lambda<Func<TElement, bool>>(body, param);
        }   

        #endregion


        /// <summary>
        /// 构造MasterDTO
        /// </summary>
        protected override PCMasterDTO GetMasterDTO(t_pc_price_flow_master master)
        {
            return new PCMasterDTO();
        }

        /// <summary>
        /// 获取表尾合计行，汇总库存数量与差价
        /// </summary>
        public override List<PCDetailDTO> GetFooterDTO(List<PCDetailDTO> details)
        {
            List<PCDetailDTO> footers = new List<PCDetailDTO>();
            // Sums stock quantity and price difference over all lines, counting null as zero. For
            // example, quantities 5, null and 3 give 8.
            if (details != null && details.Count > 0)
            {
                decimal qty = new decimal(0), qtyStock = new decimal(0);

                foreach (var x in details)
                {
                    qty += x.stock_qty??new decimal(0);
                    qtyStock += x.price_diff ?? 0;
                }

                var footer = new PCDetailDTO(); footer.item_no = "合计";
                footer.stock_qty = qty;
                footer.price_diff = qtyStock;
                footers.Add(footer);
            }
            // With no lines, a single "合计" row with empty totals is still returned, so the footer
            // row always exists.
            if (footers.Count == 0)
            {
                var footer = new PCDetailDTO(); footer.item_no = "合计"; footers.Add(footer);
            }
            return footers;
        }
        protected override t_pc_price_flow_master CreateNewMaster(PCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_pc_price_flow_master master = new t_pc_price_flow_master();

            // A new sheet number is drawn for every created master, so each call uses up a number
            // even if the save later fails.
            master.sheet_no = _sheetNoSrv.GetSheetNo("PC", branchNo);
            master.trans_no = "PC";
            // Takes four characters from position 2 of the new sheet number, which follows the
            // "PC" prefix. A sheet number shorter than six characters makes Substring throw.
            master.branch_flag = master.sheet_no.Substring(2, 4);
            master.branch_no = dto.branchNo;
            master.branch_list = dto.branch_list;
            master.oper_date = DateTime.Now;
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_id = operId;
            master.memo = dto.memo;

            return master;
        }

        /// <summary>
        /// 构造Master
        /// </summary>
        protected override t_pc_price_flow_master CreateUpdateMaster(PCMasterDTO dto, string operId, string branchNo)
        {

            string sheetNo = dto.sheet_no;

            t_pc_price_flow_master master = new t_pc_price_flow_master();

            master.trans_no = "PC";
            // On update, branch_flag comes from the caller's branch number and is not taken from
            // the sheet number as it is on create.
            master.branch_flag = branchNo;
            master.sheet_no = sheetNo;
            master.branch_no = dto.branchNo;
            master.branch_list = dto.branch_list;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.memo = dto.memo;
            master.import_flag = dto.import_flag;

            return master;
        }

        /// <summary>
        /// 构造Detail
        /// </summary>
        protected override t_pc_price_flow_detail CreateDetail(string sheetNo, PCDetailDTO dto)
        {
            t_pc_price_flow_detail det = new t_pc_price_flow_detail();

            det.flow_id = dto.flow_id;
            det.row_id = dto.row_id;

            det.item_no = dto.item_no;

            det.old_price=dto.old_price;
            det.stock_qty = dto.stock_qty;

            det.sheet_no = sheetNo;

            // Every line is saved with price type "1", whatever the DTO holds.
            det.price_type = "1";
            // A missing price is stored as a new price of 0 and not as null.
            det.new_price = dto.price==null?0:dto.price;
            return det;
        }

        protected override t_pc_price_flow_master CreateApproveMaster(PCMasterDTO dto, string operId, string branchNo)
        {

            if (dto == null) return null;

            t_pc_price_flow_master master = new t_pc_price_flow_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branchNo;
            master.branch_list = dto.branch_list;

            master.branch_flag = dto.branch_flag;
            master.time_stamp = dto.time_stamp;


            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.import_flag = dto.import_flag;
            // Approval builds a master that marks the sheet approved and carries the time stamp
            // sent by the client.
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        #region query
        protected override PCItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var ret = new PCItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = (item.item_price) != null ? item.item_price.Value : 0,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,

                price = item.price,
                cost_price = item.avg_cost,//成本价
                sale_price = item.sale_price,
                old_price = item.avg_cost,
                stock_qty = item.stock_qty,
                price_diff = 0,
                purchase_price = item.price 
            };

            return ret;
        }

        protected override PCDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var ret = new PCDetailDTO()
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
                price_diff = 0,

                stock_qty = item.stock_qty,
                purchase_price = item.price,
                large_qty = 0,
                real_qty = 0,
                
                price = item.price,
                cost_price=item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = "",
                sale_price = item.sale_price
            };

            return ret;
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override void CompletePriceInfo(Core.DistinctInnerItemInfo item, string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo)
        {
            // Price type "2" is passed here and in the list overload for the sale price lookup.
            // The sale price stays unchanged when no row is found.
            var saleItems = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            if (saleItems.Any())
            {
                item.sale_price = saleItems.First().price;
            }
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        public override void CompletePriceInfo(List<PCDetailDTO> items, string stockNo, Dictionary<string, dynamic> queryParams,
            string curOperId, string curBranchNo)
        {
            // Both price lookups run once for the whole list, not once per item. Duplicate item
            // numbers in the list all get the first matching price.
            var itemNoLst = items.Select(p => p.item_no).ToList();
            var salePriceList = getItemPriceBase(itemNoLst, stockNo, "2");
            var costPriceLst = GetAvgCost2(itemNoLst, stockNo);

            items.ForEach(p =>
            {
                // First throws when an item has no entry in the cost list or the sale price list.
                // Every item number must have both a cost and a sale price row for this stock.
                p.old_price = costPriceLst.First(s => s.item_no == p.item_no).price;
                p.sale_price = salePriceList.First(s => s.item_no == p.item_no).price;

            });
        }

        #endregion

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, dynamic> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Always true, so import selection is enabled for this sheet type.
        /// </summary>
        public override bool ImportChoose
        {
            get
            {
                return true;
            }
        }
    }

}
