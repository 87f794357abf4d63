/*
 * Serves delivery sheets (配送清单) by filling in hooks of the generic PDeliveryBusinessAppService
 * base for item lookup, pricing, validation, import and master-record building. Every item-filter
 * hook returns the same CreateBaseWhereExpr list, so entering, scanning, selecting and importing
 * items all apply one filter set. Prices come from getItemPriceBase with the code "X", for one
 * item or for a whole detail list. Master entities are built separately for new, edited and
 * approved sheets, each carrying its own fields and approve flag. SheetToNCPBFormatFile checks
 * that a sheet exists, is approved and has details, and reports failures through its ref info
 * string.
 */
using EVMETOR.ESHOP5.PublicComponent;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;

using System.Transactions;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 配送清单
    /// </summary>
    public partial class PDeliveryAppService : PDeliveryBusinessAppService<PDeliveryMasterDTO, PDeliveryDetailDTO, PDeliveryOrderDTO, t_pd_sheet_master, t_pd_sheet_detail>
    {
        /// <summary>
        /// Supplies new sheet numbers in CreateNewMaster; it is the only one of these service
        /// fields read in this class.
        /// </summary>
        private Domain.Common.Contract.ISheetNoService _sheetNoSrv;
        private Domain.Admin.Contract.ISysSettingService _sysSrv;
        private Domain.Admin.Contract.IOperGrantService _grantSrv;
        private Domain.Pur.Contract.IPOSetting _poSetSrv;
        private static bool _isItemExactMatch = false;

        /// <summary>
        /// Passes a PDeliveryValidator to the base class and creates each domain service directly,
        /// so an instance needs no injected dependencies.
        /// </summary>
        public PDeliveryAppService()
            : base(new Domain.Prc.Implement.PDeliveryValidator())
        {
            _sheetNoSrv = new Domain.Common.Implement.SheetNoService();
            _sysSrv = new Domain.Admin.Implement.SysSettingService();
            _grantSrv = new Domain.Admin.Implement.OperGrantService();
            _poSetSrv = new Domain.Pur.Implement.POSetting();
        }

        #region 商品信息处理
        /// <summary>
        /// 商品回车选购方法WHERE表达式生成
        /// </summary>
        /// <param name="dicQueryParams">附加参数</param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Returns the shared base filter list without adding conditions, like the scan, select
            // and import hooks.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 处理价格补充信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            ////价格：取促销价；无促销取零售价
            List<Domain.Common.Contract.PriceDTO> schemePrice;
            // Requests the price of one item only, so the first row returned is taken as that
            // item's price without checking item_no.
            schemePrice = this.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "X");
            // When no price row comes back, item.scheme_price keeps whatever value it already had.
            if (schemePrice.Any())
            {
                item.scheme_price = schemePrice.First().price;
            }
        }
        /// <summary>
        /// 商品扫描WHERE表达式生成
        /// </summary>
        /// <param name="dicQueryParams">附加参数</param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 商品列表选择方法WHERE表达式生成
        /// </summary>
        /// <param name="dicQueryParams">附加参数</param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 补充价格表紧急
        /// </summary>
        /// <param name="items"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        public override void CompletePriceInfo(List<PDeliveryDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Collects the item numbers of all details so prices are fetched in one call rather
            // than once per detail.
            var itemNos = items.Select(p => p.item_no).ToList();    //商品编号s

            //促销、零售价格
            var schemePrice = this.getItemPriceBase(itemNos, stockNo, "X");

            // Each detail takes the first price row whose item_no matches its own, so duplicate
            // detail rows for one item get the same price.
            items.ForEach(p =>
            {
                var itemNo = p.item_no;

                //促销@零售价格：取促销价；无促销取零售价
                if (schemePrice.Any(s => s.item_no == p.item_no))
                {
                    // Sets both scheme_price and plan_scheme_price to the same looked-up price; a
                    // detail with no matching row keeps both old values.
                    p.scheme_price = schemePrice.First(s => s.item_no == p.item_no).price;
                    p.plan_scheme_price = schemePrice.First(s => s.item_no == p.item_no).price;
                }
            });
        }
        /// <summary>
        /// 商品合法性判定
        /// </summary>
        /// <param name="items"></param>
        /// <param name="itemNo"></param>
        /// <param name="validItems"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // validItems is assigned before any return, so the out parameter is always an empty
            // list at the least.
            validItems = new List<InnerItemInfo>();
            // A null input list is treated the same as an empty one.
            var tmpItems = items ?? new List<InnerItemInfo>();
            if (tmpItems.Count == 0)
            {
                // Returning 0 with msg set signals failure to the caller; a positive return is the
                // number of usable items.
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else if (tmpItems.Count == 1)
            {
                // Status and sale_flag are only checked one by one when exactly one item matched,
                // so the message can name that item.
                var item = tmpItems.First();
                // A single item whose status is not "1" is rejected before its sale_flag is looked
                // at.
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                else
                {
                    // Codes "3" and "2" each reject a single item with their own message.
                    if (item.sale_flag == "3")
                    {
                        msg = string.Format("商品【{0}】已停购！", itemNo);
                        return 0;
                    }
                    if (item.sale_flag == "2")
                    {
                        msg = string.Format("商品【{0}】已淘汰！", itemNo);
                        return 0;
                    }
                }
            }

            // With several matches, status is not checked and only sale_flag "2" and "3" rows are
            // dropped; for example three matches with sale_flag "1", "2" and "3" leave one item
            // and the method returns 1.
            validItems = tmpItems.Where(e => e.sale_flag != "2" && e.sale_flag != "3").ToList();
            // Covers the case where every one of several matches carried a rejected sale_flag.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }
        #endregion

        #region SCAN处理
        protected override void RefreshScanDetailDTO(PDeliveryDetailDTO d)
        {
        }
        #endregion

        #region ItemNo处理
        protected override void RefreshItemDTO(PDeliveryItemDTO d)
        {

        }
        #endregion

        #region 批量导入
        /// <summary>
        /// 商品导入方法WHERE表达式生成
        /// </summary>
        /// <param name="dicQueryParams">附加参数</param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        protected override void RefreshImportDetailDTO(PDeliveryDetailDTO detDTO)
        {
        }
        protected override void RefreshImportDetailDTO(PDeliveryDetailDTO detDTO, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only mapped columns whose dest is scheme_price or plan_scheme_price are read here;
            // other mappings leave the DTO unchanged in this method.
            foreach (var item in columnMaps)
            {
                switch (item.dest)
                {
                    case "scheme_price":
                        // The cell is looked up by the map's source column name and converted with
                        // TryDec before being stored.
                        detDTO.scheme_price = importData[item.source].TryDec();
                        break;
                    case "plan_scheme_price":
                        detDTO.plan_scheme_price = importData[item.source].TryDec();
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region 引入商品、扫描条码
        protected override List<PDeliveryDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            var details = new List<PDeliveryDetailDTO>();

            return details;
        }
        #endregion

        #region 基础数据获取、格式化方法
        #endregion

        #region 编辑处理
        protected override t_pd_sheet_master CreateNewMaster(PDeliveryMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null master rather than an exception.
            if (dto == null) return null;

            // branch_no and branch_flag both come from the caller's branchNo, not the DTO; the
            // sheet number is drawn from the sheet-number service using "ZZ" and that branch, the
            // same "ZZ" stored in trans_no, and the sheet starts not approved with audit_status
            // "0".
            var master = new t_pd_sheet_master
            {
                branch_no = branchNo,
                branch_list = dto.branch_list,
                start_date = dto.start_date,
                end_date = dto.end_date,
                memo = dto.memo,
                oper_date = DateTime.Now,
                oper_id = operId,
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("ZZ", branchNo),
                branch_flag = branchNo,
                approve_flag = ApproveFlag.NotApproved,
                order_status = OrderStatus.Not,
                trans_no = "ZZ",
                audit_status = "0",
            };

            return master;
        }
        #endregion

        #region 审核处理
        protected override t_pd_sheet_master CreateUpdateMaster(PDeliveryMasterDTO dto, string operId, string branchNo)
        {
            // Keeps the DTO's sheet_no and time_stamp to identify the record being edited, and
            // sets approve_flag back to NotApproved on every edit.
            var master = new t_pd_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_list = dto.branch_list,
                memo = dto.memo,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                branch_flag = branchNo,
                start_date = dto.start_date,
                end_date = dto.end_date,
                branch_no = branchNo,
            };

            return master;
        }
        protected override t_pd_sheet_master CreateApproveMaster(PDeliveryMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            // Records the approving operator in confirm_man and the current time in work_date,
            // marks the sheet Approved, and also carries over the DTO's dates, memo and
            // branch_list.
            var master = new t_pd_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                start_date = dto.start_date,
                end_date = dto.end_date,
                memo = dto.memo,
                branch_list = dto.branch_list
            };

            return master;
        }
        #endregion

        #region 导出
        #endregion

        #region 保存处理
        #region new save
        protected void BeforeNewSave(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo)
        {
        }
        #endregion

        #region update save
        protected void BeforeUpdateSave(t_pd_sheet_master master, List<t_pd_sheet_detail> details, List<t_pd_sheet_detail> addedDetails, List<t_pd_sheet_detail> deletedDetails, List<t_pd_sheet_detail> updatedDetails, string operId, string branchNo)
        {
        }
        /// <summary>
        /// Returns true and leaves err unchanged; a subclass may override it to report a failure.
        /// </summary>
        protected virtual bool AfterUpdateSave(t_pd_sheet_master master, List<t_pd_sheet_detail> details, List<t_pd_sheet_detail> addedDetails, List<t_pd_sheet_detail> deletedDetails, List<t_pd_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return true;
        }
        #endregion

        #endregion

        #region 审核、弃审
        /// <summary>
        /// 审核前验查（主表、明细集合）Master、details
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool BeforeApprove(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Returns true without checking the master or details and leaves err unchanged.
            return true;
        }
        /// <summary>
        /// 审核后处理（主表、明细集合）Master、details
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool AfterApprove(t_pd_sheet_master master, List<t_pd_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Returns true and does no work after approval; err is left unchanged.
            return true;
        }
        #endregion

        #region 终止
        #endregion

        #region 生成订单文件
        /// <summary>
        /// 生成订单文件
        /// </summary>
        /// <param name="sheetQO"></param>
        /// <param name="ftpPath"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool SheetToNCPBFormatFile(PDeliveryQO sheetQO, string ftpPath, ref string info)
        {
            // The sheet is found by sheet_no alone; if several rows matched, only the first is
            // used.
            var master = Repository.GetByExpression<t_pd_sheet_master>(m => m.sheet_no == sheetQO.sheet_no).FirstOrDefault();
            if (master == null)
            {
                info = "没有找到单据，导出失败！";
                return false;
            }
            // Only sheets whose approve_flag is Approved pass; a not-approved sheet fails with its
            // own message.
            if (master.approve_flag != Domain.Core.ApproveFlag.Approved)
            {
                info = "单据没有审核，不能导出！";
                return false;
            }

            var sheetNos = new List<string>();
            sheetNos.Add(sheetQO.sheet_no);
            // GetDetails takes a list of sheet numbers, so the single sheet number is wrapped in a
            // one-item list.
            var details = this.GetDetails(sheetNos);
            // A null result and an empty list are both treated as having no details to export.
            if (details == null || details.Count == 0)
            {
                info = "导出明细不能为空！";
                return false;
            }

            // info is written only on the failure paths, so a true result leaves the caller's info
            // string as it was.
            return true;
        }
        #endregion
    }
}
