/*
 * Purchase-sheet service for sheets typed "YX", built on the generic PurchaseBusinessAppService
 * and overriding its steps. Before-save hooks fix each detail's sub_amt against price × quantity.
 * The Create* methods then map DTOs to t_pm_sheet_master and t_pm_sheet_detail entities, and the
 * Deal*ReturnMasterDTO methods copy saved values back to the client DTO. Price completion combines
 * purchase, post-PF, sale and average-cost lookups. Item filters and validity checks limit what
 * can be scanned, selected or imported, and CheckDataGrant turns an operator's data rights into a
 * type plus a quoted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 永续订单服务.该类型具有以下能力：
    /// 1、无单据资料新增保存
    /// 2、修改资料后再保存
    /// 3、审核
    /// 4、反审核
    /// 5、作废
    /// 6、取消作废
    /// 7、获取最后进价
    /// 8、根据进货单单号获取商品(itemNo)
    /// 9、获取参考采购价
    ///10、获取参考库存
    /// </summary>
    public partial class YXAppService : PurchaseBusinessAppService<YXMasterDTO, YXDetailDTO, YXOrderDTO, YXItemDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region Fields
        #region 系统服务
        private IYXSetting _yxSetSrv;
        /// <summary>
        /// Issues the number for new sheets, keyed by the "YX" prefix and the login branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSrv;
        /// <summary>
        /// Source of the operator data rights that CheckDataGrant reads.
        /// </summary>
        private IOperGrantService _grantSrv;
        #endregion

        /// <summary>
        /// Static, so every instance of the service shares this one value.
        /// </summary>
        private static bool _isItemExactMatch = false;
        #endregion

        #region Ctor

        /// <summary>
        /// 初始化类型YXAppService的新实例.
        /// </summary>
        public YXAppService()
            : base(new YXValidator())
        {
            // Each service instance builds its own collaborators here rather than receiving them
            // from outside.
            _yxSetSrv = new YXSetting();
            _sheetNoSrv = new SheetNoService();
            _sysSrv = new SysSettingService();
            _grantSrv = new OperGrantService();
        }

        #endregion

        #region Properties
        /// <summary>
        /// 单据验证器
        /// </summary>
        protected virtual IYXValidator Validator
        {
            // The `as` cast gives null instead of throwing when the validator held by the base
            // does not implement IYXValidator.
            get { return base.SheetValidator as IYXValidator; }
        }
        #endregion

        #region Methods

        #region 预处理
        /// <summary>
        /// Normalizes each detail's sub_amt before the base save logic runs, so everything the base
        /// does later sees the adjusted amounts.
        /// </summary>
        protected override void BeforeNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var d in details)
            {
                // With AutoCalcPrice off, the amount is overwritten by the unrounded product, so
                // the tolerance check below finds no difference for that row.
                if (AutoCalcPrice == false)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();

                // Rows whose price is missing, zero or negative skip the check and keep their
                // sub_amt as it stands.
                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    // When the amount is auto-calculated, the client's sub_amt is kept unless it
                    // strays from price × quantity by more than 0.0005 per unit of quantity. Past
                    // that, it is replaced by the product rounded to 4 places.
                    // Example: price 1.2345, qty 10 gives a product of 12.345 and a tolerance of
                    // 0.005. A sub_amt of 12.30 is off by 0.045, so it becomes 12.345.
                    decimal diffAmt = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    // The tolerance grows with quantity. At quantity 0 it is 0, so any nonzero
                    // sub_amt becomes 0. With a negative quantity the tolerance is negative, so
                    // Math.Abs always exceeds it and the rounded product is always written.
                    decimal minDiffAmt = d.real_qty.GetValueOrDefault() * 0.0005m;
                    if (Math.Abs(diffAmt) > minDiffAmt)
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                }
            }

            // Called last so the base hook receives the corrected rows.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Applies the same sub_amt rule as BeforeNewSave to the full detail list and to the added
        /// and updated lists. Deleted rows are passed on unchanged.
        /// </summary>
        protected override void BeforeUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists become empty lists. The loops then run safely, and the
            // base hook receives non-null lists for these two.
            addedDetails = addedDetails ?? new List<t_pm_sheet_detail>();
            updatedDetails = updatedDetails ?? new List<t_pm_sheet_detail>();

            foreach (var d in details)
            {
                if (AutoCalcPrice == false)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();

                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal diffAmt = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal minDiffAmt = d.real_qty.GetValueOrDefault() * 0.0005m;
                    if (Math.Abs(diffAmt) > minDiffAmt)
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                }
            }

            // Added rows get the same price × quantity normalization as the full list.
            foreach (var d in addedDetails)
            {
                if (AutoCalcPrice == false)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();

                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal diffAmt = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal minDiffAmt = d.real_qty.GetValueOrDefault() * 0.0005m;
                    if (Math.Abs(diffAmt) > minDiffAmt)
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                }

            }

            // Updated rows get the same normalization as well.
            foreach (var d in updatedDetails)
            {
                if (AutoCalcPrice == false)
                    d.sub_amt = d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();

                if (d.valid_price.GetValueOrDefault() > 0)
                {
                    decimal diffAmt = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                    decimal minDiffAmt = d.real_qty.GetValueOrDefault() * 0.0005m;
                    if (Math.Abs(diffAmt) > minDiffAmt)
                        d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                }
            }

            // The base receives the substituted empty lists, not the original nulls.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }
        #endregion

        /// <summary>
        /// Builds the entity for a brand-new sheet. The sheet number comes from the number service,
        /// and the workflow fields are set to their starting values.
        /// </summary>
        protected override t_pm_sheet_master CreateNewMaster(YXMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master instead of an exception.
            if (dto == null) return null;

            // The sheet number and branch_flag use the login branchNo argument, not dto.branch_no.
            // The supplier comes from dto.sup_no, and oper_id is the calling operator.
            var master = new t_pm_sheet_master()
            {
                branch_no = dto.branch_no
                ,
                order_man = dto.order_man
                ,
                memo = dto.memo
                ,
                supcust_no = dto.sup_no
                ,
                valid_date = dto.valid_date
                ,
                oper_date = dto.oper_date
                ,
                oper_id = operId
                ,
                time_stamp = dto.time_stamp
                ,
                sheet_no = _sheetNoSrv.GetSheetNo("YX", branchNo)
                ,
                branch_flag = branchNo
                ,
                approve_flag = ApproveFlag.NotApproved
                ,
                order_status = OrderStatus.Not
                ,
                db_no = "+"
                ,
                trans_no = "YX"
                ,
                audit_status = "0"
            };
            return master;
        }

        /// <summary>
        /// Builds the entity for an edited sheet. Only the fields listed are set, so oper_id,
        /// oper_date, trans_no, order_status and audit_status stay at their defaults on this
        /// object. Every edit puts approve_flag back to NotApproved. There is no null check, so a
        /// null DTO throws.
        /// </summary>
        protected override t_pm_sheet_master CreateUpdateMaster(YXMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_pm_sheet_master()
            {
                sheet_no = dto.sheet_no
                ,
                branch_no = dto.branch_no
                ,
                memo = dto.memo
                ,
                supcust_no = dto.sup_no
                ,
                valid_date = dto.valid_date
                ,
                order_man = dto.order_man
                ,
                time_stamp = dto.time_stamp
                ,
                modified_id = operId
                ,
                modified_date = DateTime.Now
                ,
                approve_flag = ApproveFlag.NotApproved
            };
            return master;
        }

        /// <summary>
        /// Copies values the new save produced back into the DTO returned to the client. Because
        /// they are read from master, they reflect whatever the save left on it, such as sheet
        /// number, amount, print count and time stamp.
        /// </summary>
        protected override void DealNewReturnMasterDTO(YXMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// For an edit, modify_name is the operName argument as passed and is not looked up from
        /// modified_id.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(YXMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Maps one DTO row to an entity row. dto.price becomes valid_price, which the before-save
        /// hooks use for the sub_amt check, and order_qty and come_num always start at 0.
        /// </summary>
        protected override t_pm_sheet_detail CreateDetail(string sheetNo, YXDetailDTO dto)
        {
            var detail = new t_pm_sheet_detail()
            {
                flow_id = dto.flow_id
                ,
                row_id = dto.row_id
                ,
                item_no = dto.item_no
                ,
                large_qty = dto.large_qty
                ,
                memo = dto.memo
                ,
                real_qty = dto.real_qty
                ,
                sale_price = dto.sale_price
                ,
                send_qty = dto.send_qty
                ,
                sheet_no = sheetNo
                ,
                sub_amt = dto.sub_amt
                ,
                tax = dto.tax
                ,
                valid_price = dto.price
                ,
                produce_date = dto.produce_date
                ,
                item_barcode = dto.item_barcode
                ,
                order_qty = 0
                ,
                come_num = 0
                ,
                package_ratio = dto.package_ratio
            };
            return detail;
        }



        #region GetValidPurchasePrice 进价
        #endregion

        #region GetSchemePrice 供货价
        #endregion

        #endregion

        #region ISHEET接口

        #region 参考信息
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The stock location comes from the "branchNo" query parameter, or an empty string
            // when that key is absent.
            object stockNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = this.getBranchStockQty(obj.item_no, Convert.ToString(stockNo));
        }
        #endregion
        #region 参考信息
        /// <summary>
        /// Prefixes "永续订单" to the base name, so an export named "X.xls" by the base would become
        /// "永续订单X.xls".
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "永续订单" + fileName;
            return fileName;
        }

        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            var fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "永续订单" + fileName;
            return fileName;
        }
        #endregion

        #region 获取表尾
        #endregion

        #region 按全部商品录入
        #region 状态改变事件
        #endregion
        #endregion

        #region 商品编码扫描录入

        #region 补充和刷新商品的最新进价、销售价
        /// <summary>
        /// Fills price and sale_price for one scanned item. It returns silently when the item, its
        /// item_no or the operator id is missing.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId))
                return;

            var itemNos = new List<string>() { item.item_no };

            // The supplier comes from the "supplyNo" query parameter, with an empty string when
            // the key is absent.
            object supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

            var priceLst = new List<Domain.Common.Contract.PriceDTO>();
            var salePriceLst = new List<Domain.Common.Contract.PriceDTO>();
            var pfPriceLst = new List<Domain.Common.Contract.PriceDTON>();

            priceLst = this.GetValidPrice(stockNo, Convert.ToString(supplyNo), itemNos);
            try
            {
                // Any exception from the post-PF lookup is swallowed, and pfPriceLst stays the
                // empty list created above, so that price step is skipped.
                pfPriceLst = this.GetValidPriceAfterPF(stockNo, Convert.ToString(supplyNo), itemNos);
            }
            catch (Exception)
            {
            }
            // Sale price comes from the shared item-price lookup with price type "2".
            salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            // First throws InvalidOperationException if the list is non-empty but has no entry for
            // this item_no.
            if (priceLst != null && priceLst.Count > 0)
                item.price = (priceLst.First(s => s.item_no == item.item_no)).price;

            // A post-PF price that has a value replaces the purchase price set above, so post-PF
            // takes precedence for item.price.
            if (pfPriceLst != null && pfPriceLst.Count > 0)
            {
                var pfPrice = pfPriceLst.First(s => s.item_no == item.item_no).price;
                if (pfPrice.HasValue) item.price = pfPrice;
            }

            if (salePriceLst != null && salePriceLst.Count > 0)
                item.sale_price = salePriceLst.First(s => s.item_no == item.item_no).price;
        }
        #endregion

        #region OnItemScan
        /// <summary>
        /// Scanning, selecting and importing all share the filter from CreateBaseWhereExpr.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region SelectItem
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion

        #region 补充和刷新商品的最新进价、销售价
        /// <summary>
        /// Batch version for sheet rows. It adds average cost, and, unlike the single-item version,
        /// it stores the post-PF price in pf_price and leaves price as it is.
        /// </summary>
        public override void CompletePriceInfo(List<YXDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
                return;
            // All lookups below take this one item-number list, and each row is then matched by
            // item_no with First. A non-empty list with no entry for a row's item_no therefore
            // throws.
            var itemNos = items.Select(p => p.item_no).ToList();

            object supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

            var priceLst = new List<Domain.Common.Contract.PriceDTO>();
            var salePriceLst = new List<Domain.Common.Contract.PriceDTO>();
            var costPriceList = new List<Domain.Common.Contract.PriceDTO>();
            var pfPriceLst = new List<Domain.Common.Contract.PriceDTON>();

            priceLst = this.GetValidPrice(stockNo, Convert.ToString(supplyNo), itemNos);
            try
            {
                pfPriceLst = this.GetValidPriceAfterPF(stockNo, Convert.ToString(supplyNo), itemNos);
            }
            catch (Exception)
            {
            }
            salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            costPriceList = this.GetAvgCost(itemNos, stockNo);

            items.ForEach(p =>
            {
                if (priceLst != null && priceLst.Count > 0)
                    p.price = (priceLst.First(s => s.item_no == p.item_no)).price;
                // item_price is copied after the purchase lookup. When that lookup returns
                // nothing, the row's incoming price is what gets copied.
                p.item_price = p.price;
                if (salePriceLst != null && salePriceLst.Count > 0)
                    p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                if (costPriceList != null && costPriceList.Count > 0)
                    p.cost_price = costPriceList.First(s => s.item_no == p.item_no).price;
                if (pfPriceLst != null && pfPriceLst.Count > 0)
                {
                    var pfPrice = pfPriceLst.First(s => s.item_no == p.item_no).price;
                    // Rows whose post-PF price is null keep their previous pf_price.
                    if (pfPrice.HasValue) p.pf_price = pfPrice;
                }
            });
        }
        #endregion

        #endregion

        #region OnImportData
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion
        #endregion

        #region 权限控制
        /// <summary>
        /// Returns false only when the operator has no data rights at all. If any right is allData,
        /// type stays allData and grantData stays empty. Otherwise each customQueryClassData or
        /// operClassData right with a non-empty typeList sets both outputs, and a later matching
        /// right overwrites an earlier one.
        /// </summary>
        protected bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.allData;
            grantData = string.Empty;
            var dataRights = this._grantSrv.GetDataRights(operId);
            if (!dataRights.Any())
            {
                return false;
            }
            if (!dataRights.Any(e => e.dataRightType == DataRightType.allData))
            {
                foreach (var dateRight in dataRights)
                {
                    if (dateRight.dataRightType == DataRightType.customQueryClassData)
                    {
                        if (dateRight.typeList.Count > 0)
                        {
                            type = DataRightType.customQueryClassData;
                            // Each entry is wrapped in single quotes and joined by commas, so
                            // ["01","02"] becomes "'01','02'".
                            var typeList = dateRight.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                            grantData = string.Join(",", typeList);
                        }
                    }
                    if (dateRight.dataRightType == DataRightType.operClassData)
                    {
                        if (dateRight.typeList.Count > 0)
                        {
                            type = DataRightType.operClassData;
                            var typeList = dateRight.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                            grantData = string.Join(",", typeList);
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        #region 选择商品
        #region OnItemScan
        #endregion
        #region 系统服务








        #endregion
        #region 商品编码扫描录入
        #region 检验商品是否符合事务单据存储要求
        #endregion
        #region 获取商品中符合该事务单据存储要求的
        /// <summary>
        /// 获取商品中符合该事务单据存储要求的
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Drops items whose sale_flag is "2" or "3" and keeps only those with item_stock "1".
            // Because item_stock must already be "1", the combine_sta alternative admits no other
            // items.
            var validItems = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && e.item_stock == "1"
                    && (e.item_stock == "1" || e.combine_sta == "1")
                ).ToList();
            return validItems;
        }
        #endregion

        #region 添加商品信息数据源合法性验证

        /// <summary>
        /// Checks run in a fixed order, and the first failure sets msg and returns false. Example:
        /// status "1", item_stock "0", combine_sta "1", sale_flag "2" passes the status and stock
        /// checks and then fails with the message for sale_flag "2".
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            else if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }
        #endregion
        #endregion
        #region Private Methods

        #region 排序
        protected override Func<YXDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // The base ordering is the default. The cases below override it for these column
            // names, and any other key keeps the base result.
            Func<YXDetailDTO, object> orderFunc = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    orderFunc = e => e.sale_price;
                    break;
                case "sale_total":
                    orderFunc = e => e.sale_total;
                    break;
                case "send_qty":
                    orderFunc = e => e.send_qty;
                    break;
                case "stock_type":
                    orderFunc = e => e.stock_type;
                    break;
                case "item_barcode":
                    orderFunc = e => e.item_barcode;
                    break;
                case "produce_date":
                    orderFunc = e => e.produce_date;
                    break;
                case "place_no":
                    orderFunc = e => e.place_no;
                    break;
                case "place_name":
                    orderFunc = e => e.place_name;
                    break;
                case "package_ratio":
                    orderFunc = e => e.package_ratio;
                    break;
            }
            return orderFunc;
        }
        #endregion

        #endregion

        #region 选择单据
        #endregion

        #endregion
    }
}
