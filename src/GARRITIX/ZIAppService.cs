/*
 * Turns direct-delivery receiving sheets ("ZI") between DTOs and
 * t_zm_sheet_master/t_zm_sheet_detail entities by overriding hooks of PurchaseBusinessAppService.
 * On save, detail rows have sub_amt recomputed from price times quantity before the base class
 * persists them. On create, update and approve, the master is rebuilt from the DTO with the
 * matching status fields, and the generated values are copied back to the returned DTO. Item
 * lookup is filtered by stock, combination and sale flags, then priced from three lookups. The
 * detail grid comes from a SQL text built here with the sort clause and a location sub-query
 * spliced in, and the purchase settings come from IPOSetting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Pur;
using System.Transactions;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService : PurchaseBusinessAppService<ZIMasterDTO, ZIDetailDTO, ZIOrderDTO, ZIItemDTO, t_zm_sheet_master, t_zm_sheet_detail>
    {
        /// <summary>
        /// Source of every purchase setting exposed below; each property asks it again on every
        /// read.
        /// </summary>
        IPOSetting _poSetSrv;
        /// <summary>
        /// Issues new sheet numbers in CreateNewMaster.
        /// </summary>
        ISheetNoService _sheetNoSrv;

        ISysSettingService _sysSrv;
        IOperGrantService _grantSrv;
        IBranchService _branchSrv;
        ICache _cache;

        bool isJiaMengPurchase;
        string _curOperId;
        string _curBranchNo;

        /// <summary>
        /// Builds its own concrete services and passes a ZIValidator to the base class, which the
        /// Validator property relies on.
        /// </summary>
        public ZIAppService()
            : base(new ZIValidator())
        {
            _poSetSrv = new POSetting();
            _sheetNoSrv = new SheetNoService();
            _sysSrv = new SysSettingService();
            _grantSrv = new OperGrantService();

            _cache = new EVMETOR.ESHOP5.Infrastructure.Cache.Cache();

            _branchSrv = new BranchService();
        }

        /// <summary>
        /// The cast succeeds because the constructor hands the base class a ZIValidator; a subclass
        /// that supplies a different validator must still implement IZIValidator.
        /// </summary>
        protected virtual IZIValidator Validator
        {
            get
            {
                return (IZIValidator)base.SheetValidator;
            }
        }

        #region 重写单据保存
        /// <summary>
        /// Runs before the base class saves a new sheet. It fixes each row's sub_amt so the stored
        /// amount agrees with valid_price × real_qty, either exactly or within a small tolerance.
        /// </summary>
        protected override void BeforeNewSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var detail in details)
            {
                //不自动补差价时
                if (!AutoCalcPrice)
                {
                    // With auto price adjustment off, the amount is always the plain product, so
                    // the tolerance check below finds no difference and leaves it.
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                }
                // Rows with a zero, negative or null price keep whatever sub_amt they carry, for
                // example a free item with an entered amount.
                if (!(detail.valid_price.GetValueOrDefault() > 0))
                    continue;

                // d1 is the gap between the entered amount and the exact product.
                var d1 = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                // The tolerance grows with quantity. For example, price 2.5 and qty 3 give a
                // product of 7.5 and a tolerance of 0.00015. An amount of 7.50012 (d1 0.00012) is
                // kept, while 7.6 (d1 0.1) is replaced.
                var d2 = detail.real_qty.GetValueOrDefault() * 0.00005M;
                if (!(Math.Abs(d1) > d2))
                    continue;
                ;
                // Replaces the out-of-tolerance amount with the product rounded to 4 places,
                // halves away from zero.
                detail.sub_amt = decimal.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }
        /// <summary>
        /// Same amount correction as for a new sheet, applied to an edited sheet. The full detail
        /// list only gets the plain-product reset, while added and updated rows also get the
        /// tolerance check.
        /// </summary>
        protected override void BeforeUpdateSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, List<t_zm_sheet_detail> addedDetails, List<t_zm_sheet_detail> deletedDetails, List<t_zm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added/updated lists are replaced with empty ones, so the loops below and the
            // base call receive lists rather than null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_zm_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_zm_sheet_detail>();
            }
            // Here only the AutoCalcPrice-off reset is applied; price tolerance is checked on the
            // added and updated rows below.
            foreach (var detail in details)
            {
                //不自动补差价时
                if (!AutoCalcPrice)
                {
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                }
            }
            // Added rows follow the same rule as in BeforeNewSave: a reset when auto adjustment is
            // off, then a rounded product when the gap exceeds qty × 0.00005.
            foreach (var detail in addedDetails)
            {
                //不自动补差价时
                if (!AutoCalcPrice)
                {
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                }

                if (!(detail.valid_price.GetValueOrDefault() > 0))
                    continue;

                var d1 = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                var d2 = detail.real_qty.GetValueOrDefault() * 0.00005M;
                if (!(Math.Abs(d1) > d2))
                    continue;
                ;
                detail.sub_amt = decimal.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
            }
            // Updated rows get the identical treatment to added rows.
            foreach (var detail in updatedDetails)
            {
                //不自动补差价时
                if (!AutoCalcPrice)
                {
                    detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                }

                if (!(detail.valid_price.GetValueOrDefault() > 0))
                    continue;

                var d1 = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                var d2 = detail.real_qty.GetValueOrDefault() * 0.00005M;
                if (!(Math.Abs(d1) > d2))
                    continue;
                ;
                detail.sub_amt = decimal.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
            }
            // The base call receives the possibly replaced empty lists, not the caller's nulls.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Builds the master entity for a new sheet. A null DTO yields null. The sheet number,
        /// branch_flag and operator come from the login context rather than from the DTO.
        /// </summary>
        protected override t_zm_sheet_master CreateNewMaster(ZIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_zm_sheet_master master = new t_zm_sheet_master();

            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.out_branch_no = dto.out_branch_no;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            // The sheet number is drawn with the "ZI" prefix for the logged-in branch, not for
            // dto.branch_no.
            master.sheet_no = _sheetNoSrv.GetSheetNo("ZI", branchNo);
            master.branch_flag = branchNo;
            // A new sheet always starts unapproved and with order status Not.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = "+";
            master.trans_no = "ZI";
            master.sp_flag = "3";          //平台数据类型为2,DC直配数据类型为3

            return master;
        }

        /// <summary>
        /// Builds the master entity for an update. It fills modified_id/modified_date instead of
        /// oper_id/oper_date and resets approval to not approved. There is no null check on dto
        /// here, unlike the new and approve variants.
        /// </summary>
        protected override t_zm_sheet_master CreateUpdateMaster(ZIMasterDTO dto, string operId, string branchNo)
        {
            t_zm_sheet_master master = new t_zm_sheet_master();

            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.voucher_no = dto.voucher_no;
            master.out_branch_no = dto.out_branch_no;
            master.memo = dto.memo;

            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            // time_stamp is carried from the DTO as received.
            master.time_stamp = dto.time_stamp;

            master.modified_id = operId;
            master.modified_date = DateTime.Now;
            // Any edit puts the sheet back to not approved.
            master.approve_flag = ApproveFlag.NotApproved;

            master.branch_flag = branchNo;
            master.trans_no = "ZI";
            return master;
        }

        /// <summary>
        /// Copies the values produced during the new save (sheet number, time stamp, amount, print
        /// count) back onto the DTO returned to the caller.
        /// </summary>
        protected override void DealNewReturnMasterDTO(ZIMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Copies the modification fields and the new time stamp back onto the returned DTO after
        /// an update.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(ZIMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Maps one detail DTO to an entity under the given sheet number. Numeric fields that are
        /// null in the DTO become 0, and dto.price becomes valid_price, the column the save hooks
        /// use for amounts.
        /// </summary>
        protected override t_zm_sheet_detail CreateDetail(string sheetNo, ZIDetailDTO dto)
        {
            t_zm_sheet_detail detail = new t_zm_sheet_detail();

            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;

            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty ?? 0;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty ?? 0;
            detail.sale_price = dto.sale_price ?? 0;
            detail.send_qty = dto.send_qty ?? 0;
            detail.sheet_no = sheetNo;
            detail.sub_amt = dto.sub_amt ?? 0;
            detail.tax = dto.tax ?? 0;
            detail.valid_price = dto.price ?? 0;
            detail.valid_date = dto.valid_date;
            detail.item_barcode = dto.item_barcode;
            detail.produce_date = dto.produce_date;
            detail.orgi_price = dto.orgi_price ?? 0;
            return detail;
        }

        /// <summary>
        /// Builds the master entity used for approval. Unlike the new and update paths, branch_flag
        /// comes from the DTO, and sheet_amt is taken as sent. The approving operator and the
        /// current time are stamped as confirm_man and work_date.
        /// </summary>
        protected override t_zm_sheet_master CreateApproveMaster(ZIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_zm_sheet_master master = new t_zm_sheet_master();

            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.voucher_no = dto.voucher_no;

            master.branch_flag = dto.branch_flag;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.out_branch_no = dto.out_branch_no;

            master.sheet_amt = dto.sheet_amt;

            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            master.trans_no = "ZI";

            return master;
        }

        /// <summary>
        /// 审核单据之后返回类的数据处理
        /// </summary>
        /// <param name="mstDTO">返回的值</param>
        /// <param name="master">实体类</param>
        /// <param name="operId">操作人id</param>
        /// <param name="operName">操作人名字</param>
        /// <param name="branchNo">机构id</param>
        /// <param name="branchName">机构名字</param>
        protected override void DealApproveReturnMasterDTO(ZIMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Marks the returned DTO approved and copies the approver, approval time and new time
            // stamp from the entity.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        #endregion

        protected override ZIMasterDTO GetMasterDTO(t_zm_sheet_master master)
        {
            var dto = new ZIMasterDTO();

            return dto;
        }

        #region 导出


        /// <summary>
        /// 获取商品导出excel文件前缀
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Prepends a fixed text prefix to the file name the base class builds for the sheet.
            string fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "直配收货" + fileName;
            return fileName;
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// 根据传入的明细参数获取合计行
        /// </summary>
        /// <param name="details">明细参数</param>
        /// <returns>合计行</returns>
        public override List<ZIDetailDTO> GetFooterDTO(List<ZIDetailDTO> details)
        {
            // Always returns exactly one footer row labelled in item_no. Null quantities and
            // amounts count as 0; for example, rows with real_qty 3 and null sum to 3. A null or
            // empty detail list gives a row with only the label.
            List<ZIDetailDTO> footerDatas = new List<ZIDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal large_qtyCount = 0;//大单位
                decimal real_qtyCount = 0;//总数量合计
                decimal send_qtyCount = 0;//要货数量
                decimal sub_amtCount = 0;//总金额合计
                decimal sale_total_Count = 0;//零售金额合计
                decimal tax_amt_Count = 0;//税额合计
                decimal send_amt_Count = 0;//要货金额合计

                foreach (var row in details)
                {
                    large_qtyCount += row.large_qty.GetValueOrDefault(0);
                    real_qtyCount += row.real_qty.GetValueOrDefault(0);
                    send_qtyCount += row.send_qty.GetValueOrDefault(0);
                    sub_amtCount += row.sub_amt.GetValueOrDefault(0);
                    sale_total_Count += row.sale_total.GetValueOrDefault(0);
                    tax_amt_Count += row.tax_amt.GetValueOrDefault(0);
                    send_amt_Count += row.send_amt.GetValueOrDefault(0);
                }

                var footer = new ZIDetailDTO()
                {
                    item_no = "合计",
                    large_qty = large_qtyCount,   //大单位
                    real_qty = real_qtyCount,          //总数量合计
                    send_qty = send_qtyCount,             //要货数量合计
                    sub_amt = sub_amtCount,//总金额合计
                    sale_total = sale_total_Count,   //零售金额合计
                    tax_amt = tax_amt_Count,  //税合计
                    send_amt = send_amt_Count, //要货金额合计
                };
                footerDatas.Add(footer);
            }
            // Reached only when details were null or empty, so the grid still gets a labelled
            // total row.
            if (footerDatas.Count == 0)
            {
                var footer = new ZIDetailDTO
                {
                    item_no = "合计",
                };
                footerDatas.Add(footer);
            }
            return footerDatas;
        }

        #endregion

        #region 获取商品查询配置器条件表达式

        /// <summary>
        /// 生成添加商品参数查询条件
        /// </summary>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>商品查询条件表达式</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Entering, scanning, selecting and importing items all delegate to
            // CreateBaseWhereExpr, so the four paths filter items the same way.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 补充商品价格信息
        /// </summary>
        /// <param name="item">待补充商品</param>
        /// <param name="stockNo">供应商号</param>
        /// <param name="queryParams">供应商条件</param>
        /// <param name="curOperId">当前操作人</param>
        /// <param name="curBranchNo">当前机构</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Wraps the single item in a one-row list and reuses the list overload, which fills
            // prices on that row in place.
            var priceDtos = new List<ZIDetailDTO>();
            priceDtos.Add(new ZIDetailDTO { item_no = item.item_no });

            CompletePriceInfo(priceDtos, stockNo, queryParams, curOperId, curBranchNo);

            // If the list overload returned early (for example with an empty curOperId), the row
            // has no prices and the null checks below leave the item's existing values unchanged.
            if (priceDtos == null || priceDtos.Count != 1) return;

            var priceDto = priceDtos[0];
            // Only values that were found overwrite the item, and cost_price is written to
            // avg_cost.
            if (priceDto.price.HasValue) item.price = priceDto.price;
            if (priceDto.sale_price.HasValue) item.sale_price = priceDto.sale_price;
            if (priceDto.cost_price.HasValue) item.avg_cost = priceDto.cost_price;
        }
        /// <summary>
        /// 通过扫描添加商品查询配置器
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 根据选择商品参数创建查询表达式
        /// </summary>
        /// <param name="dicQueryParams">选择商品查询参数</param>
        /// <returns>选择商品查询条件表达式</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// 获取商品价格信息
        /// </summary>
        /// <param name="items">明细数据</param>
        /// <param name="stockNo">机构</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">当前操作人</param>
        /// <param name="curBranchNo">当前机构</param>
        /// <returns></returns>
        public override void CompletePriceInfo(List<ZIDetailDTO> items, string stockNo, Dictionary<string, object> queryParams,
                                    string curOperId, string curBranchNo)
        {
            // Fills price, sale_price and cost_price on each row in place. Nothing happens for an
            // empty list or when no current operator is given. queryParams must be non-null.
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId)) return;

            var itemNos = items.Select(p => p.item_no).ToList();
            // The supplier comes only from the "supplyNo" key; without it an empty supplier is
            // passed to the price lookup.
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";

            var priceLst = new List<PriceDTO>();
            var salePriceLst = new List<PriceDTO>();
            var costPriceList = new List<PriceDTO>();

            //获取价格
            priceLst = GetValidPrice(stockNo, supplyNo, itemNos);

            // Three independent lookups: a valid purchase price for the branch and supplier, a
            // base item price, and the average cost for the branch.
            salePriceLst = getItemPriceBase(itemNos, stockNo, "2");
            costPriceList = GetAvgCost(itemNos, stockNo);

            // A lookup that returned an empty or null list is skipped and leaves that field unset.
            // A non-empty list must contain every row's item_no, because First throws
            // InvalidOperationException when no entry matches.
            items.ForEach(p =>
            {
                if (priceLst != null && priceLst.Count > 0)
                    p.price = priceLst.First(s => s.item_no == p.item_no).price;

                if (salePriceLst != null && salePriceLst.Count > 0)
                    p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;

                if (costPriceList != null && costPriceList.Count > 0)
                    p.cost_price = costPriceList.First(s => s.item_no == p.item_no).price;

            });
        }

        /// <summary>
        /// 生成导入Excel明细查询条件
        /// </summary>
        /// <param name="dicQueryParams">查询参数</param>
        /// <returns>商品查询条件表达式</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


        /// <summary>
        /// Converts an item record into an item DTO. Optional property-name loading runs first,
        /// then the weighed quantity is applied when both fresh flags are set, then FreshItem, then
        /// the cache refresh.
        /// </summary>
        private void getItemsEx(ref ZIItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, DistinctInnerItemInfo firstItem)
        {
            //补充自定义属性名称
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(firstItem);
                }
                catch (Exception err)
                {
                    // A failure to load property names is appended to msg (for example "" becomes
                    // ";label:error") and does not stop the conversion.
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", err.Message);
                }
            }

            itemDTO = Convert2ItemDTO(firstItem);
            // The weighed quantity is set before FreshItem runs, so FreshItem sees it.
            if (bFreshItem && bFreshWgt)
                itemDTO.real_qty = decFreshQty;

            //自动称重处理
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            //更新缓存
            RefreshItemDTO(itemDTO);
        }
        #endregion

        #region 获取系统参数和业务规则


        /// <summary>
        /// 使用主供应商验证
        /// </summary>
        public bool UseMainSupply
        {
            get
            {
                // Each setting property reads IPOSetting on every access; nothing is cached in
                // this class.
                return _poSetSrv.UseMainSupply();
            }
        }

        /// <summary>
        /// 采购进价大于建议售价警告
        /// </summary>
        public bool PromptInPriceLargerCost
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerCost();
            }
        }

        /// <summary>
        /// 采购进价大于参考售价警告
        /// </summary>
        public bool PromptInPriceLargerInfoIn
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerInfoIn();
            }
        }

        /// <summary>
        /// 采购必须订货
        /// </summary>
        public bool MustOrder
        {
            get
            {
                return _poSetSrv.MustOrder();
            }
        }

        /// <summary>
        /// 确认付款须审核
        /// </summary>
        public bool PromptPayAfterApprove
        {
            get
            {
                return _poSetSrv.PromptPayAfterApprove();
            }
        }

        /// <summary>
        /// 自动补差价
        /// </summary>
        public bool AutoCalcPrice
        {
            get
            {
                // Read once per detail row by the save hooks, so it decides whether sub_amt is
                // reset to the plain product.
                return _poSetSrv.AutoCalcPrice();
            }
        }

        /// <summary>
        /// 享受0折优惠
        /// </summary>
        public bool PiZero
        {
            get
            {
                return _poSetSrv.PiZero();
            }
        }

        /// <summary>
        /// 采购更新成本价
        /// </summary>
        public bool PiUpdateInPrice
        {
            get
            {
                return _poSetSrv.PiUpdateInPrice();
            }
        }

        /// <summary>
        /// 变更采购供应商
        /// </summary>
        public bool PiUpdateSupply
        {
            get
            {
                return _poSetSrv.PiUpdateSupply();
            }
        }

        /// <summary>
        /// 只能进货
        /// </summary>
        public bool InOnlyOne
        {
            get
            {
                return _poSetSrv.InOnlyOne();
            }
        }

        /// <summary>
        /// 执行订单不能超量
        /// </summary>
        public bool PiQtyLimitByOrder
        {
            get
            {
                return _poSetSrv.PiQtyLimitByOrder();
            }
        }

        /// <summary>
        /// 专卖店系统有中央厨房优惠价信息, 进出货业务关联
        /// </summary>
        public bool BranchInOutByCenter
        {
            get
            {
                return _poSetSrv.BranchInOutByCenter();
            }
        }

        /// <summary>
        /// POS小票打印左边留白字符串
        /// </summary>
        public string PosPrintLeftPad
        {
            get
            {
                return _poSetSrv.PosPrintLeftPad();
            }
        }

        /// <summary>
        /// 超量不收
        /// </summary>
        public bool OverNotIn
        {
            get
            {
                return _poSetSrv.OverNotIn();
            }
        }

        /// <summary>
        /// 忽略商品批次及效期
        /// </summary>
        public bool IgnoreItemBatch
        {
            get
            {
                return _poSetSrv.IgnoreItemBatch();
            }
        }
        #endregion

        #region 添加商品自定义条件筛选

        /// <summary>
        /// Returns how many items may be used and fills validItems. Zero with a message means
        /// rejection. A single match gets a specific reason, while several matches are filtered
        /// silently.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty and produces the "not found" message.
            var inners = items ?? new List<InnerItemInfo>();

            if (inners.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或者无效！", itemNo);
                return 0;
            }
            else
            {
                // With exactly one match, checks run in order (status, then stock/combination,
                // then sale_flag "3", then "2"), and the first failure sets the message. A match
                // that passes falls through to the filter and returns 1.
                if (inners.Count == 1)
                {
                    var inner = inners.First();
                    if (inner.status != "1")
                    {
                        msg = string.Format("商品【{0}】不允许采购！", itemNo);//当前商品状态
                        return 0;
                    }
                    //进销平台，不能包含不管理库存，非组合品的商品
                    else if ((inner.item_stock != "1" && inner.combine_sta != "1"))
                    {
                        msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", itemNo);
                        return 0;
                    }

                    //进销平台，不能包含已停购的商品
                    else if (inner.sale_flag == "3")
                    {
                        msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", itemNo);
                        return 0;
                    }
                    else if (inner.sale_flag == "2")
                    {
                        msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                        return 0;
                    }
                }

                //过滤商品数据范围，重新赋值
                validItems = inners.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
                // The filter keeps rows whose sale_flag is neither "2" nor "3" and that either
                // manage stock or are combined items. It does not look at status, so with several
                // matches only these flags decide.
                if (validItems.Count == 0)
                {
                    msg = "没有符合条件的商品！";
                    return 0;
                }

                // The count of surviving rows is the method's result; the base class receives the
                // filtered list through validItems.
                return validItems.Count;
            }
        }


        /// <summary>
        /// 验证商品是否有效
        /// </summary>
        /// <param name="item">商品</param>
        /// <param name="msg">输出信息</param>
        /// <returns>验证结果</returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Same checks and order as the single-match branch of ValidateItems. For example,
            // status "1" with item_stock "0" and combine_sta "0" fails on the stock rule before
            // sale_flag is looked at.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);//当前商品状态
                return false;
            }
            //进销平台，不能包含不管理库存，非组合品的商品
            else if ((item.item_stock != "1" && item.combine_sta != "1"))
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }

            //进销平台，不能包含已停购的商品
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

        #region 参照表



        #endregion

        #region 打印


        #endregion

        #region 扩展方法

        /// <summary>
        /// 获取入库单据天数参数
        /// </summary>
        /// <returns></returns>
        public string GetSheetDay()
        {
            // Reads the "in_sheet_day" system value through the base class's sysSetSrv and returns
            // it as a string without parsing.
            var dtys = base.sysSetSrv.GetSystemValByVarId("in_sheet_day", null, true);
            return dtys;
        }

        protected override List<ZIItemDTO> SortList(List<ZIItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            // 排序
            string sortStr;
            Func<ZIItemDTO, object> sortObj;
            // The "sort" key picks the column. With no "sort" key the list is ordered by item_no
            // ascending.
            if (dicQueryParams.ContainsKey("sort"))
            {
                //排序字段
                sortStr = Convert.ToString(dicQueryParams["sort"]);
                // The "order" value is used through dynamic ToObject<string>(), so it must be an
                // object exposing that method at run time, as a JSON token does. A missing or null
                // value gives "".
                var sortAsc = dicQueryParams.ContainsKey("order") && dicQueryParams["order"] != null ? (string)((dynamic)dicQueryParams["order"]).ToObject<string>() : "";
                // Only "asc" sorts ascending. Any other or missing order sorts descending; for
                // example, sort=price with no order lists the highest price first.
                bool enableSortAsc = sortAsc == "asc";
                //排序条件
                switch (sortStr)
                {
                    case "item_no":
                        sortObj = item => item.item_no;
                        break;
                    case "item_subno":
                        sortObj = item => item.item_subno;
                        break;
                    case "item_name":
                        sortObj = item => item.item_name;
                        break;
                    case "unit_no":
                        sortObj = item => item.unit_no;
                        break;
                    case "item_size":
                        sortObj = item => item.item_size;
                        break;
                    case "item_rem":
                        sortObj = item => item.item_rem;
                        break;
                    case "price":
                        sortObj = item => item.price;
                        break;
                    case "sale_price":
                        sortObj = item => item.sale_price;
                        break;
                    case "stock_qty":
                        sortObj = item => item.stock_qty;
                        break;
                    case "build_date":
                        sortObj = item => item.build_date;
                        break;
                    default:
                        // An unrecognised sort column falls back to item_no.
                        sortObj = item => item.item_no;
                        break;
                }
                if (enableSortAsc)
                {
                    // OrderBy/OrderByDescending are stable, so rows with equal keys keep their
                    // incoming order.
                    items = items.OrderBy(sortObj).ToList();
                }
                else
                {
                    items = items.OrderByDescending(sortObj).ToList();
                }
            }
            else
            {
                //默认商品编号排序
                sortObj = item => item.item_no;
                items = items.OrderBy(sortObj).ToList();
            }

            return items;
        }

        /// <summary>
        /// 根据商品信息获取商品DTO
        /// </summary>
        /// <param name="itemDTO">商品信息DTO</param>
        /// <param name="msg">返回信息---异常捕获信息</param>
        /// <param name="isProCodeOpen">是否加载自定义属性信息</param>
        /// <param name="bFreshItem">是否自动称重</param>
        /// <param name="bFreshWgt">是否称重</param>
        /// <param name="decFreshAmt">金额</param>
        /// <param name="decFreshQty">数量</param>
        /// <param name="item">商品信息</param>
        private void GetItemsEx(ref ZIItemDTO itemDTO, ref string msg, bool isProCodeOpen, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty, ZIItemDTO item)
        {
            //补充自定义属性名称
            if (isProCodeOpen)
            {
                try
                {
                    // Same steps as getItemsEx, but starts from an existing ZIItemDTO and uses the
                    // _new conversion and property-name helpers.
                    CompleteProCodeName_new(item);
                }
                catch (Exception err)
                {
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", err.Message);
                }
            }

            // The DTO passed as item is converted into a new itemDTO, which replaces the caller's
            // reference.
            itemDTO = Convert2ItemDTO_new(item);
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }

            //自动称重处理
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            //更新缓存
            RefreshItemDTO(itemDTO);
        }

        /// <summary>
        /// 查询配置器查询SSQL
        /// </summary>
        /// <param name="dicParams"></param>
        /// <returns></returns>
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            var sql = new StringBuilder();
            var placeSql = new StringBuilder();
            // The sort clause is spliced into a row_number() over the result CTE, where avg_rate
            // and difference_price do not exist yet. They are therefore replaced by their
            // expressions over sale_total and sub_amt. For example, "order by avg_rate desc"
            // becomes "order by (case when sale_total=0 then 0 else
            // (sale_total-sub_amt)/sale_total end) desc".
            if (orderBy.Contains("avg_rate")) orderBy = orderBy.Replace("avg_rate","(case when sale_total=0 then 0 else (sale_total-sub_amt)/sale_total end)");
            if (orderBy.Contains("difference_price")) orderBy = orderBy.Replace("difference_price", "(sale_total-sub_amt)");

            // With a branch, each detail row gets the smallest place_no among that branch's stock
            // targets whose place status is '0'. Without one, every row gets an empty location.
            if (!string.IsNullOrWhiteSpace(branchNo))
            {
                // This text refers to the dt CTE, so it only works once spliced into the tg CTE of
                // the query below.
                placeSql.Append(@"select flow_id, item_no,place.place_no,place.place_name from t_bd_item_place as place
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
                placeSql.Append(@"select
								dt.flow_id, dt.item_no, '' as place_no ,'' as place_name
							from dt
						");
            }

            // The query needs @p_sheet_no, @p_pageIndex, @p_pageSize and, for the branch variant
            // of tg, @p_branch_no. {0} is the location sub-query and {1} must be a full "order by
            // ..." clause, since it sits inside over( ). Each detail row (flow_id) is joined to
            // its item, location, branch stock and licence type. Derived columns include tax_amt =
            // sub_amt × tax / (1 + tax) (sub_amt 113 with tax 0.13 gives 13, untaxed_income 100)
            // and avg_rate, which is 0 when sale_total is 0. Rows come out ordered by the computed
            // id.
            sql.AppendFormat(@"declare @sheet_no varchar(20), @pageIndex int, @pageSize int;
					declare @start_id int, @end_id int;
					select @sheet_no = @p_sheet_no, @pageIndex = @p_pageIndex, @pageSize = @p_pageSize
					select @start_id = ((case when @pageIndex <= 0 then 0 else @pageIndex-1 end) * @pageSize)+1, @end_id = (case when @pageIndex <= 0 then 1 else @pageIndex end) * @pageSize
					;with dt as
					(
						select
							mt.branch_no,
							flow_id, dt.sheet_no, item_no, row_id,
							 large_qty, real_qty, send_qty,
							orgi_price, valid_price, sub_amt, tax, sale_price, dt.memo,
							produce_date, item_barcode, dt.valid_date
						from t_zm_sheet_detail as dt
						inner join t_zm_sheet_master as mt on mt.sheet_no = dt.sheet_no
						where mt.trans_no = 'ZI' and mt.sheet_no = @sheet_no
					),
					item as (
						select dt.flow_id, item.item_no, item.item_subno, item.item_englishname, item.item_name, item.unit_no, item.item_size,
						item.item_clsno, cls.item_clsname, brand.item_brandname, brand.item_brand, item.purchase_spec, item.package_ratio, item.price,
						item.product_area, item.combine_sta, item.box_conn_qty, item.stock_type, item.valid_days, item.item_rem, item.item_supcust,
						item.pro_code1,item.pro_code2,item.pro_code3,item.pro_code4,item.pro_code5,item.pro_code6,item.pro_code7,item.pro_code8,item.pro_code9 ,item.vip_price
							,main_supcust AS supcust_no,sup_name
						from dt
						inner join t_bd_item_info as item on dt.item_no = item.item_no
						left join t_bd_item_cls as cls on cls.item_clsno = item.item_clsno
						left join t_bd_item_brand as brand on brand.item_brand = item.item_brand
						LEFT JOIN t_bd_supcust_info AS sup ON sup.supcust_no=item.main_supcust
					),
					lic as (
						select ib.item_brand,lt.[type_name], item.flow_id
						from item
						inner join t_bd_item_brand as ib on ib.item_brand = item.item_brand
						inner join t_bd_licence_type as lt on ib.licence_type = lt.type_no
					),
					tg as (
						{0}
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
							item_name=isnull(item_name,''),
							unit_no=isnull(unit_no,''),
							item_size=isnull(item_size,''),
							item_clsname=isnull(item_clsname,''),
                            item_clsno=isnull(item_clsno,''),
							item_brandname=isnull(item.item_brandname,''),
                            item_brand=isnull(item.item_brand,''),
							purchase_spec=isnull(purchase_spec,1),
							large_qty=isnull(dt.large_qty,0.00),
							real_qty=isnull(dt.real_qty,0.00),
							package_ratio=isnull(package_ratio,0),
							send_qty=isnull(send_qty,0.00),
							tax=isnull(dt.tax,0.00),
							price=isnull(dt.valid_price,0.00),
                            orgi_price = isnull(dt.orgi_price,0.00),
							memo=isnull(memo,''),item_price=isnull(item.price,0.00),
							sub_amt=isnull(sub_amt,0.00),
							sale_price=isnull(sale_price,0.00),cost_price=isnull(st.avg_cost,0.00),
							sale_total=isnull(dt.sale_price,0.00) * isnull(dt.real_qty,0.00),
							tax_amt = ( isnull(dt.sub_amt,0.00) * isnull(dt.tax,0.00) / (1+isnull(dt.tax,0.00)) ),
							place_no = isnull(tg.place_no,''),
							place_name = isnull(tg.place_name,''),
							product_area = isnull(product_area,''),
							stock_qty=isnull(st.stock_qty,0.00),
							combine_sta=isnull(combine_sta,'0'),
							box_conn_qty=isnull(box_conn_qty,'1'),
							--licence = isnull(dt.licence,''),
							produce_date=dt.produce_date,valid_date=dt.valid_date,
							item_barcode=isnull(dt.item_barcode,''),stock_type=isnull(item.stock_type,'0'),
							valid_days=isnull(item.valid_days,'0'),licenceType=isnull(lic.[type_name],''),
							pro_code1=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=item.pro_code1),''),
							pro_code2=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=item.pro_code2),''),
							pro_code3=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=item.pro_code3),''),
							pro_code4=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=item.pro_code4),''),
							pro_code5=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=item.pro_code5),''),
							pro_code6=isnull((select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=item.pro_code6),''),
							pro_code7=isnull(item.pro_code7,''),
							pro_code8=isnull(item.pro_code8,''),
							pro_code9=isnull(item.pro_code9,'') ,
							vip_price=isnull(item.vip_price,0),
							supcust_no=isnull(item.supcust_no,'') ,
							sup_name=isnull(item.sup_name,'')
						from dt
						inner join item on item.item_no = dt.item_no and item.flow_id = dt.flow_id
						left join tg on tg.item_no = dt.item_no and tg.flow_id = dt.flow_id
						left join st on st.item_no = dt.item_no and st.flow_id = dt.flow_id
						left join lic on lic.item_brand = item.item_brand and lic.flow_id = item.flow_id
					),
					sort as (
						select row_number() over( {1} ) as id,rs.flow_id
						from result as rs
					)
					select
					rs.flow_id,sort.id,sheet_no,rs.item_no, row_id,
					item_subno,item_englishname,item_name,unit_no,item_size,item_clsno,item_clsname,item_brandname,item_brand,
					spec = purchase_spec,item_rem,item_supcust,
					large_qty,real_qty,package_ratio,send_qty,
					tax,price,memo,sub_amt,sale_price,item_price,orgi_price,
					sale_total,tax_amt,place_no,place_name,
					product_area,stock_qty,cost_price,cost_amt=cost_price*real_qty,
					combine_sta,box_conn_qty,licenceType,
					produce_date,valid_date,item_barcode,stock_type,valid_days,
					po_large_qty=0.00,po_real_qty=0.00,po_price=0.00,po_send_qty=0.00,pf_price=0.00,
					send_amt=send_qty * price,untaxed_income=sub_amt / (1+tax),difference_price=sale_total - sub_amt,
					avg_rate= case when sale_total = 0 then 0 else ((sale_total - sub_amt) / sale_total) end,
					pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,pro_code7,pro_code8,pro_code9 ,vip_price ,supcust_no,sup_name
					from [result] as rs inner join sort on sort.flow_id = rs.flow_id
					where 1=1 order by id asc
					", placeSql.ToString(), orderBy);
            // Returns the SQL text only; the caller supplies the parameters and executes it.
            return sql.ToString();
        }

        /// <summary>
        /// 获取明细自定义SQL查询参数
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            // Missing keys fall back to defaults: an empty branch, trade type "0" and header
            // "0000". IsBranchLeague and IsAreaLogin must parse as "true"/"false", or bool.Parse
            // throws FormatException.
            string branch_no = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;

            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            string currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
            // The sizes given cap the values sent: an input longer than the size, for example an
            // operator id over 4 characters, is cut to that length. @p_date is today's date as
            // yyyy-MM-dd.
            return new List<SqlParameter>
            {
                new SqlParameter("@p_tradeType", SqlDbType.VarChar,1){Value = tradeType},
                new SqlParameter("@p_currentBranchNo", SqlDbType.VarChar,8){Value = currentBranchNo},
                new SqlParameter("@p_branchHeader", SqlDbType.VarChar,4){Value = branchHeader},
                new SqlParameter("@p_branch_no", SqlDbType.VarChar,8){Value = branch_no},
                new SqlParameter("@p_date", SqlDbType.VarChar,10){Value = DateTime.Today.ToString("yyyy-MM-dd")},
                new SqlParameter("@p_oper_id", SqlDbType.VarChar,4){Value = currentOperId}
            };
        }


        #endregion "扩展方法"

        #region 兼容旧版进销存


        #endregion

        public partial class RefInfoDto
        {
            /// <summary>
            /// Nullable fields let rows without a quantity, price or approval date be represented
            /// without defaults.
            /// </summary>
            public decimal? real_qty { get; set; }

            public decimal? valid_price { get; set; }

            public DateTime? work_date { get; set; }
        }

    }


}
