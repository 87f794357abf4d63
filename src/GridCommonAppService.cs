/*
 * Loads, saves and restores the grid column layout each operator sees, plus per-menu
 * reference-info choices. Loading starts from a grid flag's default rows and may add property
 * columns, apply a sheet spec and price rights, overlay the operator's saved rows, and then sort
 * and convert. Saving writes the operator's rows into t_sys_grid_column_setting, and restoring
 * deletes them before rebuilding the defaults. Reference choices follow the same pattern through
 * t_sys_sheet_referinfooperset, where having no rows for an operator means every item is shown.
 * QueryBranch supplies the branches behind the dynamic per-branch columns.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application
{
    public partial class GridCommonAppService : BaseAppService
    {
        /// <summary>
        /// Used by DealItemAdditionalProps for the nine pro_code switches; only the ninth switch
        /// also takes the grid flag.
        /// </summary>
        private IItemSettingService _itemSetSrv;
        /// <summary>
        /// Used by DealItemAdditionalVipps for annex properties 1 to 10.
        /// </summary>
        private IVipSettingService _vipSetSrv;
        public GridCommonAppService()
        {
            this._itemSetSrv = new ItemSettingService();
            this._vipSetSrv = new VipSettingService();
        }

        /// <summary>
        /// Inserts or updates one operator's rows for one grid, one row per field. The existence
        /// check uses the gridFlag argument, while each row takes its flag from its own DTO. On
        /// error it returns false and puts the exception message in err instead of throwing.
        /// </summary>
        public virtual bool SaveColumnSetting(List<GridColumnDTO> dtos,string gridFlag,string operId, ref string err)
        {
            try
            {
                // Each DTO becomes a row stamped with operId, with hidden and sortable converted
                // to "1" or "0".
                var cols = dtos.Select(e => CreateColumnSetting(e, operId)).ToList();
                using (var _evmetorRepo = new EvmetorRepository())
                {
                    if (_evmetorRepo.t_sys_grid_column_setting.Any(p => p.operId == operId && p.flag == gridFlag))
                    {
                        // Gets the field names already saved for this operator and grid. Rows
                        // whose field is among them are updated and the rest are inserted. For
                        // example, if item_no and item_name are saved and item_no and price
                        // arrive, price is inserted and item_no is updated.
                        var dbCols = _evmetorRepo.t_sys_grid_column_setting.Where(p => p.operId == operId && p.flag == gridFlag).Select(p => p.field);
                        var tempCols = cols.Where(p => !dbCols.Contains(p.field)).ToList();
                        // Takes what is left of cols after removing tempCols, which are the rows
                        // whose field is already stored.
                        var delCols = cols.Except(tempCols).ToList();

                        _evmetorRepo.Add(tempCols);
                        _evmetorRepo.Update(delCols);
                    } else
                    {
                        // On the first save for this operator and grid, every row is inserted.
                        _evmetorRepo.Add(cols);
                    }
                    // Inserts and updates are written together by a single Save call.
                    _evmetorRepo.Save();
                }
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// hidden and sortable store "1" only for true; false and null both store "0". Display
        /// properties such as align and formatter are not copied into the saved row.
        /// </summary>
        private t_sys_grid_column_setting CreateColumnSetting(GridColumnDTO dto, string operId)
        {
            return new t_sys_grid_column_setting
            {
                field = dto.field,
                flag = dto.flag,
                hidden = dto.hidden.HasValue ? (dto.hidden.Value ? "1" : "0" ): "0",
                orderIndex = dto.orderIndex,
                sortable = dto.sortable.HasValue ? (dto.sortable.Value ? "1" : "0") : "0",
                title = dto.title,
                width = dto.width,
                operId = operId,
                isPrint = dto.isPrint
            };
        }

        /// <summary>
        /// Deletes all saved rows for this operator and grid before rebuilding, so the later
        /// CustomizeColumns finds nothing to overlay and the result is the default layout after the
        /// spec, rights and property steps.
        /// </summary>
        public virtual List<GridColumnDTO> RecoverDefaultColumnsSetting(string gridFlag,string sheetType, string operId) 
        {
            var retCols = new List<GridColumnDTO>();
            try
            {
                using (var _evmetorRepo = new EvmetorRepository())
                {
                    var dbCols = _evmetorRepo.t_sys_grid_column_setting.Where(p => p.operId == operId && p.flag == gridFlag);
                    if (dbCols.Any())
                    {
                        _evmetorRepo.t_sys_grid_column_setting.RemoveRange(dbCols);
                        _evmetorRepo.Save();
                    }
                }
                // When the flag has no default rows, the saved rows are still deleted and an empty
                // list is returned.
                if (ColsDefaultSetting.Clone(gridFlag).Count > 0)
                {
                    var cols = new List<t_sys_grid_column_setting>();
                    // The steps below add and remove rows in this new list.
                    cols.AddRange(ColsDefaultSetting.Clone(gridFlag));
                    DealGridColumnSpec(gridFlag, sheetType, cols);
                    DealColumnsWithOperRights(gridFlag, operId, sheetType, cols);
                    DealItemAdditionalProps(gridFlag, cols);
                    CustomizeColumns(gridFlag, operId, cols);

                    // For these report grids, the first item_no column found gets width 110, and
                    // the loop stops there.
                    switch (gridFlag)
                    {
                        case "RptItemQuery":
                        case "RptPriceChangeQuery":
                        case "RptItemBarcode":
                        case "RptBranchItemQuery":
                        case "RptCostExceptionQuery":
                            foreach (t_sys_grid_column_setting col in cols)
                            {
                                if (col.field.Trim() == "item_no")
                                {
                                    col.width = 110;
                                    break;
                                }
                            }
                            break;
                    }

                    // Sorting by orderIndex comes after the steps that can add columns or change
                    // their index.
                    var gridCols = cols.OrderBy(e => e.orderIndex).ToList();
                    var gridColumns = ConvertGridColumns(gridCols);
                    if (gridColumns != null && gridColumns.Count > 0)
                    {
                        retCols.AddRange(gridColumns);
                    }

                }

                return retCols;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }

        /// <summary>
        /// Runs the steps in this order: spec, rights, property columns, saved customisation, and
        /// then the special-customer hook. Saved settings can therefore reach the added property
        /// columns, and the sort afterwards follows the saved orderIndex values.
        /// </summary>
        public virtual List<GridColumnDTO> LoadGridColumns(string gridFlag, string sheetType, string operId)
        {
            var retCols = new List<GridColumnDTO>();
            try
            {
                if (ColsDefaultSetting.Clone(gridFlag).Count > 0)
                {
                    var cols = ColsDefaultSetting.Clone(gridFlag);
                    DealGridColumnSpec(gridFlag, sheetType, cols);
                    DealColumnsWithOperRights(gridFlag, operId, sheetType, cols);
                    DealItemAdditionalProps(gridFlag, cols);
                    CustomizeColumns(gridFlag, operId, cols);
                    // The special-customer hook receives the list after all the standard steps,
                    // just before sorting.
                    SpecialCustomerExtendHelper.DealColumns2SpecialCustomer(cols, gridFlag, sheetType, operId);

                    var gridCols = cols.OrderBy(p => p.orderIndex).ToList();
                    var gridColumns = ConvertGridColumns(gridCols);
                    if (gridColumns != null && gridColumns.Count > 0) retCols.AddRange(gridColumns);
                }

                return retCols;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns null for a null or empty dictionary, and an empty list when no branch matches.
        /// If dy_stop_box is "1", each branch gets one column; otherwise it gets a quantity column
        /// followed by a box column. num is the last order index in use: with num 5 and two
        /// branches in two-column mode, the new columns get 6, 7, 8 and 9.
        /// </summary>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic,int num,string branch_clsNo = "")
        {
            if (dic == null || dic.Count <= 0) return null;

            string loginBranchNo = (dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null) ? dic["loginBranchNo"].ToString() : null;
            string loginTradeType = (dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null) ? dic["loginTradeType"].ToString() : null;
            // isArea is true only when the key holds a non-null value that SIConverter.TryBool
            // reads as true.
            bool isArea = dic.ContainsKey("isArea") && dic["isArea"] != null && SIConverter.TryBool(dic["isArea"].ToString());
            string areaNo = (dic.ContainsKey("areaNo") && dic["areaNo"] != null) ? dic["areaNo"].ToString() : null;
            string currentOperId = (dic.ContainsKey("currentOperId") && dic["currentOperId"] != null) ? dic["currentOperId"].ToString() : null;
            var branchs = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId, branch_clsNo);
            if (branchs == null || branchs.Count <= 0) return new List<GridColumnDTO>();

            List<GridColumnDTO> cols = new List<GridColumnDTO>();
            // Missing setting defaults to "0", which selects the two-columns-per-branch layout.
            bool storeBoxs = _sysSetSrv.GetSystemValByVarId("dy_stop_box", "0", true) == "1";
            if (storeBoxs)
                branchs.ForEach(p =>
                {
                    num += 1;
                    cols.Add(new GridColumnDTO
                    {
                        flag = "RptBranchDY",
                        field = "dynamic" + p.id,
                        title = p.name,
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1"
                    });
                });
            else
                branchs.ForEach(p =>
                {
                    num += 1;
                    cols.Add(new GridColumnDTO
                    {
                        flag = "RptBranchDY",
                        field = "dynamic" + p.id,
                        title = p.name + "要货数量",
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1"
                    });

                    // This is the second column for the same branch; the "dynamic_box" prefix
                    // keeps its field apart from the quantity field.
                    num += 1;
                    cols.Add(new GridColumnDTO
                    {
                        flag = "RptBranchDY",
                        field = "dynamic_box" + p.id,
                        title = p.name + "要货箱数",
                        width = 130,
                        align = "left",
                        halign = "center",
                        formatter = "qty",
                        editor = "",
                        sortable = true,
                        hidden = false,
                        checkbox = false,
                        isPrint = "1",
                        styler = "",
                        orderIndex = num,
                        branch_clsNo = p.branch_clsno,
                        isbranch = "1"
                    });
                });
            return cols;
        }

        /// <summary>
        /// Lists open branches (IsClose not "1", trade_type not "5") that the login context may
        /// see, each left-joined to its apply branch. If branch_clsNo is given, the list is
        /// narrowed to that one branch class.
        /// </summary>
        public List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string currentOperId, string branch_clsNo)
        {

            EvmetorRepository _evmetorRepo = new EvmetorRepository();

            var query = _evmetorRepo.t_bd_branch_info.Where(b => b.IsClose != "1" && b.trade_type != "5");

            #region 数据权限

            // In area mode, keeps branches whose class code starts with the trimmed area number;
            // for example, area "01" keeps class "0102" but not "0201". areaNo is trimmed before
            // the empty test, so it must not be null when isArea is true.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                query = query.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                List<string> chainStoreBranches = _evmetorRepo.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

            }
            else
            {
                // loginBranchNo is trimmed here, so it must not be null on this path. Any login
                // branch other than "0000" narrows the list.
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        // For trade type "1", keeps branches whose first four characters equal the
                        // login branch, branches headed by the login branch, and every branch of
                        // trade type "0" or "2". For example, login "0101" keeps "010101" and any
                        // branch with branch_header "0101".
                        query = query.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                                                    || e.branch_header == loginBranchNo.Trim()
                                                    || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else if (loginTradeType != "2")
                    {
                        // Trade type "2" gets no filter at all. Every other type keeps only
                        // branches whose first four characters equal the login branch number.
                        query = query.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    //非超级管理员
                    if (currentOperId != "1001")
                    {
                        // Branch numbers of trade type "1"; branches whose first four characters
                        // match one of these are excluded below.
                        List<string> chainStoreBranches = _evmetorRepo.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

                        OperGrantService ogs = new OperGrantService();
                        // Operators for whom SuperGrant_flag is true keep the full list. Other
                        // operators see only branches headed by "0000" that are not trade type "1"
                        // and whose four-character prefix is not a trade type "1" branch number.
                        var bl = ogs.SuperGrant_flag(currentOperId);
                        if (!bl)
                        {
                            query = query.Where(e =>
                                                        (e.branch_header == "0000" && e.trade_type != "1")
                                                        && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4))
                                                        );
                        }
                    }
                }
            }
            #endregion
            // Uses a left join on apply_branch_no, so a branch with no matching apply branch still
            // appears, with null apply_branch_no and apply_branch_name. Rows with empty or null
            // branch numbers are dropped only from the joined side.
            var query1 = from t in query
                         join b in _evmetorRepo.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on t.apply_branch_no equals b.branch_no into left1
                         from l1 in left1.DefaultIfEmpty()
                         select new BranchDTO
                         {
                             id = t.branch_no,
                             name = t.branch_name,
                             branch_clsno = t.branch_clsno,
                             man = t.branch_man,
                             tel = t.branch_tel,
                             apply_branch_no = l1.branch_no,
                             apply_branch_name = l1.branch_name
                         };

            // A null or empty branch_clsNo returns every permitted branch; otherwise only exact
            // class matches are returned.
            if (string.IsNullOrEmpty(branch_clsNo))
            {
                return query1.ToList();
            }
            else
            {
                return query1.Where(a => a.branch_clsno == branch_clsNo).ToList();
            }
            

        }

        /// <summary>
        /// Returns the default layout without the operator's saved rows and without sorting.
        /// Property columns come first, then spec, rights and the special-customer hook.
        /// </summary>
        public virtual List<GridColumnDTO> LoadDefaultGridColumns(string gridFlag, string sheetType, string operId, Dictionary<string,object> dic)
        {
            var retCols = new List<GridColumnDTO>();
            try
            {
                if (ColsDefaultSetting.Clone(gridFlag).Count > 0)
                {
                    var cols = ColsDefaultSetting.Clone(gridFlag);
                    DealItemAdditionalProps(gridFlag, cols);
                    DealGridColumnSpec(gridFlag, sheetType, cols);
                    DealColumnsWithOperRights(gridFlag, operId, sheetType, cols);
                    SpecialCustomerExtendHelper.DealColumns2SpecialCustomer(cols, gridFlag, sheetType, operId);

                    var gridColumns = ConvertGridColumns(cols);
                    if (gridColumns != null && gridColumns.Count > 0) retCols.AddRange(gridColumns);
                }

                return retCols;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public virtual List<GridColumnDTO> LoadAllDefaultGridColumns(string gridFlag, string sheetType)
        {
            // Passes the fixed operator id "1001", which DealColumnsWithOperRights hands to the
            // rights controller.
            return LoadDefaultGridColumns(gridFlag, sheetType, "1001", null);
        }

        /// <summary>
        /// With no sheet type, only the property columns and saved settings apply, and rows are
        /// returned unsorted even if saved orderIndex values changed.
        /// </summary>
        public virtual List<GridColumnDTO> LoadGridColumns(string gridFlag, string operId)
        {
            var retCols = new List<GridColumnDTO>();
            try
            {
                if (ColsDefaultSetting.Clone(gridFlag).Count > 0)
                {
                    var cols = ColsDefaultSetting.Clone(gridFlag);
                    DealItemAdditionalProps(gridFlag, cols);
                    CustomizeColumns(gridFlag, operId, cols);

                    var gridColumns = ConvertGridColumns(cols);
                    if (gridColumns != null && gridColumns.Count > 0) retCols.AddRange(gridColumns);
                }

                return retCols;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Applies the SelectItemGrid system widths first, then overlays the operator's saved rows
        /// for this grid. A saved row is matched on both flag and field, and only its width,
        /// orderIndex, hidden, isPrint and title are copied. Columns without a saved row keep their
        /// defaults, and nothing is overlaid when operId or gridFlag is null or empty.
        /// </summary>
        private void CustomizeColumns(string gridFlag, string operId, List<t_sys_grid_column_setting> retCols)
        {
            DealSystemSetting(gridFlag, retCols);

            using (var repos = new EvmetorRepository())
            {
                if (!string.IsNullOrEmpty(operId) && !string.IsNullOrEmpty(gridFlag))
                {
                    // Saved rows are fetched ordered by orderIndex; the overlay itself does not
                    // rely on that order.
                    var userCols = repos.Query<t_sys_grid_column_setting, int?>(t => t.flag == gridFlag && t.operId == operId, t => t.orderIndex, true).ToList();
                    // With no saved rows the defaults stand, and the using block still disposes
                    // the repository on this early return.
                    if (!userCols.Any()) return;
                    foreach (var col in retCols)
                    {
                        // Only rows with flag gridFlag were fetched, so a column whose own flag
                        // differs from gridFlag never finds a saved row.
                        var savedCol = userCols.FirstOrDefault(e => e.flag == col.flag && e.field == col.field);
                        if (savedCol == null) continue;
                        col.width = savedCol.width;
                        col.orderIndex = savedCol.orderIndex;
                        col.hidden = savedCol.hidden;
                        col.isPrint = savedCol.isPrint;
                        col.title = savedCol.title;
                    }
                }
            }            
        }

        /// <summary>
        /// Decides whether the nine pro_code columns belong on this grid. If an application service
        /// is found for the flag, it can switch them on; if not, the fixed list of flags below
        /// decides. Each enabled property adds a column titled with the setting text at order index
        /// 881 to 889. The VIP annex columns are handled at the end either way.
        /// </summary>
        private void DealItemAdditionalProps(string gridFlag, List<t_sys_grid_column_setting> cols)
        {
            var bl = false;
            // bl stays false when no application service is found for the flag.
            var appSrv = GetAppSerByGridFlag(gridFlag);
            if (appSrv != null)
            {
                bl = appSrv.IsItemAdditionalProps;
            }

            // The fixed list is checked only when the service lookup did not already return true.
            if (!bl)
            {
                switch (gridFlag)
                {
                    case "POGrid":
                    case "PIGrid":
                    case "ROGrid":
                    case "SSGrid":
                    case "SOGrid":
                    case "RIGrid":
                    case "YPGrid":
                    case "CRGrid":
                    case "OOGrid":
                    case "IOGrid":
                    case "PCGrid":
                    case "DYGrid":
                    case "APGrid":
                    case "DOGrid":
                    case "DIGrid":
                    case "TYGrid":
                    case "TOGrid":
                    case "TIGrid":
                    case "TAGrid":
                    case "TCGrid":
                    case "TNGrid":
                    case "YXGrid":
                    case "YDGrid":
                    case "RptDeliveryProfitItem":
                    case "RptDirectDeliveryDetailQuery":
                    case "RptDirectDeliveryQueryItemBranch":
                    case "RptDirectDeliverySummary":
                    case "RptReplenishTraceDO":
                    case "RptReplenishTraceShort":
                    case "RptReplenishTraceStoreBranchItem":
                    case "RptReplenishTraceSum":
                    case "RptPromotionSumQuery":
                    case "RptPromotionSumQuerySummary":
                    case "PurOrderStatus":
                    case "RptPurAnalysis":
                    case "RptPurchaseDetailQuery":
                    case "RptPurchaseItemQueryItem":
                    case "RptPurchaseROItemQueryItem":
                    case "RptBadsaleItem":
                    case "RptProfitAnalysisItem":
                    case "RptProfitAnalysisItemNoGroup":
                    case "RptDaysumAnalysis":
                    case "RptGoodSalesQty":
                    case "RptStockRateItem":
                    case "RptWeeksumAnalysis":
                    case "RptSaleAnalysisItem":
                    case "RptSaleAnalysisItemNoGroup":
                    case "RptSaleBaseFlagItemSn":
                    case "RptSaleBaseFlagItemBadSn":
                    case "RptSaleFlow":
                    case "RptSaleFlowNoGroup":
                    case "RptOverStock":
                    case "RptStockCare":
                    case "RptStockInOut":
                    case "RptStockQueryWS":
                    case "RptStockQueryItem":
                    case "RptStockQueryWSNoneSubSum":
                    case "RptStockWarning":
                    case "RptSSItemQuery":
                    case "RptWholesaleItemClsQueryItemSummary":
                    case "RptWholesaleItemClsQueryDetail":
                    case "RptWholesaleProfitItemSummary":
                    case "RptItemQuery":
                    case "WsmOrderStatus":
                    case "RptIOSheetAnalysisItem":
                    case "RptStockAdjustQueryTop":
                    case "RptSaleStock":
                    case "RptSaleManSaleDetail":
                    case "RptSaleSummaryItem":
                        bl = true;
                        break;
                }
            }

            if (bl)
            {
                // The same text variable is reused for all nine calls; each column takes whatever
                // text holds after its UseProp call returns true.
                var text = "";
                t_sys_grid_column_setting col;
                if (_itemSetSrv.UseProp1(ref text))
                {
                    // The fixed indexes 881 to 889 place these columns after any default columns
                    // with smaller indexes once sorted, unless a saved orderIndex moves them.
                    col = new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "pro_code1",
                        title = text,
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 881,
                        operId = ""
                    };
                    cols.Add(col); 
                }
                if (_itemSetSrv.UseProp2(ref text))
                {
                    col = new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "pro_code2",
                        title = text,
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 882,
                        operId = ""
                    };
                    cols.Add(col);
                }
                if (_itemSetSrv.UseProp3(ref text))
                {
                    col = new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "pro_code3",
                        title = text,
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 883,
                        operId = ""
                    };
                    cols.Add(col);
                }
                if (_itemSetSrv.UseProp4(ref text))
                {
                    col = new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "pro_code4",
                        title = text,
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 884,
                        operId = ""
                    };
                    cols.Add(col);
                }
                if (_itemSetSrv.UseProp5(ref text))
                {
                    col = new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "pro_code5",
                        title = text,
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 885,
                        operId = ""
                    };
                    cols.Add(col);
                }
                if (_itemSetSrv.UseProp6(ref text))
                {
                    col = new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "pro_code6",
                        title = text,
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 886,
                        operId = ""
                    };
                    cols.Add(col);
                }
                if (_itemSetSrv.UseProp7(ref text))
                {
                    col = new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "pro_code7",
                        title = text,
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 887,
                        operId = ""
                    };
                    cols.Add(col);
                }
                if (_itemSetSrv.UseProp8(ref text))
                {
                    col = new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "pro_code8",
                        title = text,
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 888,
                        operId = ""
                    };
                    cols.Add(col);
                }
                // Only the ninth property check also receives the grid flag.
                if (_itemSetSrv.UseProp9(gridFlag, ref text))
                {
                    col = new t_sys_grid_column_setting
                    {
                        flag = gridFlag,
                        field = "pro_code9",
                        title = text,
                        width = 100,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 889,
                        operId = ""
                    };
                    cols.Add(col);
                }
            }

            // Runs whatever bl is, so the VIP columns depend only on their own switch.
            DealItemAdditionalVipps(gridFlag, cols);
        }

        /// <summary>
        /// Adds up to ten annex_property columns when the application service for the flag reports
        /// IsItemAdditionalVipps; with no service found, nothing is added. Property i gets field
        /// annex_property{i} and order index 900 + i; for example, property 3 becomes
        /// annex_property3 at 903.
        /// </summary>
        public void DealItemAdditionalVipps(string gridFlag, List<t_sys_grid_column_setting> cols)
        {
            var bl = false;
            var appSrv = GetAppSerByGridFlag(gridFlag);
            if (appSrv != null)
            {
                bl = appSrv.IsItemAdditionalVipps;
            }
            if (bl)
            {
                var text = "";
                for(int i=1;i<=10;i++)
                {
                    if (_vipSetSrv.UseProp(i, ref text))
                    {
                        // Indexes 901 to 910 sit after the pro_code block at 881 to 889.
                        var orderIndex = 900 + i;
                        var col = new t_sys_grid_column_setting
                        {
                            flag = gridFlag,
                            field = string.Format("annex_property{0}",i.ToString()),
                            title = text,
                            width = 100,
                            align = "left",
                            halign = "center",
                            formatter = "",
                            editor = "",
                            sortable = "",
                            hidden = "0",
                            checkbox = "",
                            isPrint = "1",
                            styler = "",
                            orderIndex = orderIndex,
                            operId = ""
                        };
                        cols.Add(col);
                    }
                }
            }
        }

        /// <summary>
        /// For SelectItemGrid only. A system value of 0 removes item_no, item_name, item_size or
        /// item_subno; a value above 1 becomes that column's width; 1 keeps the default width.
        /// </summary>
        private void DealSystemSetting(string gridFlag,List<t_sys_grid_column_setting> cols)
        {
            if (gridFlag != "SelectItemGrid") return;

            var itemNoWth = SysSettingSrv.ItemNoSetting();
            var itemNoCol = cols.FirstOrDefault(p => p.field == "item_no");
            var itemNameWth = SysSettingSrv.ItemNameSetting();
            var itemNameCol = cols.FirstOrDefault(p => p.field == "item_name");
            var itemSizeWth = SysSettingSrv.ItemSizeSetting();
            var itemSizeCol = cols.FirstOrDefault(p => p.field == "item_size");
            var itemSubNoWth = SysSettingSrv.ItemSubnoSetting();
            var itemSubNoCol = cols.FirstOrDefault(p => p.field == "item_subno");

            if (itemNoCol != null)
            {
                if (itemNoWth == 0)
                {
                    cols.Remove(itemNoCol);
                }
                else if (itemNoWth > 1)
                {
                    itemNoCol.width = itemNoWth;
                }
            }
            if (itemSizeCol != null)
            {
                if (itemSizeWth == 0)
                {
                    cols.Remove(itemSizeCol);
                }
                else if (itemSizeWth > 1)
                {
                    itemSizeCol.width = itemSizeWth;
                }
            }
            if (itemSubNoCol != null)
            {
                if (itemSubNoWth == 0)
                {
                    cols.Remove(itemSubNoCol);
                }
                else if (itemSubNoWth > 1)
                {
                    itemSubNoCol.width = itemSubNoWth;
                }
            }
            if (itemNameCol != null)
            {
                if (itemNameWth == 0)
                {
                    cols.Remove(itemNameCol);
                }
                else if (itemNameWth > 1)
                {
                    itemNameCol.width = itemNameWth;
                }
            }
        }

        /// <summary>
        /// Runs the rights controller for the flag and sheet type, then gives every blank-flag row
        /// the first row's trimmed flag. cols[0] is read without a check, so at least one row must
        /// remain after the controller.
        /// </summary>
        private void DealColumnsWithOperRights(string gridFlag, string operId, string sheetType, List<t_sys_grid_column_setting> cols)
        {
            var operGrantCtrl = GridColumnGrantCtrlFactory.CreateGridColumnCtrl(gridFlag, sheetType);
            if (operGrantCtrl == null) return;
            operGrantCtrl.DealColumnsWithOperRights(operId, cols);

            var flag = cols[0].flag != null ? cols[0].flag.Trim() : "";
            if (!string.IsNullOrWhiteSpace(flag))
            {
                cols.ForEach(r =>
                {
                    if (string.IsNullOrWhiteSpace(r.flag))
                    {
                        r.flag = flag;
                    }
                });
            }
        }

        /// <summary>
        /// Copies the row field by field; checkbox, hidden, sortable and editable become true only
        /// for the exact string "1".
        /// </summary>
        public List<GridColumnDTO> ConvertGridColumns(List<t_sys_grid_column_setting> cols)
        {
            var retData = new List<GridColumnDTO>();
            foreach (var col in cols)
            {
                var c = new GridColumnDTO();
                c.align = col.align;
                c.checkbox = col.checkbox == "1" ? true : false;
                c.editor = col.editor;
                c.field = col.field;
                c.flag = col.flag;
                c.formatter = col.formatter;
                c.halign = col.halign;
                c.hidden = col.hidden == "1" ? true : false;
                c.orderIndex = col.orderIndex;
                c.sortable = col.sortable == "1" ? true : false;
                c.editable = col.editable == "1" ? true : false;
                c.styler = col.styler;
                c.isPrint = col.isPrint;
                c.title = col.title;
                c.width = col.width;

                retData.Add(c);
            }

            return retData;
        }

        /// <summary>
        /// A null spec leaves the list untouched.
        /// </summary>
        private void DealGridColumnSpec(string gridFlag, string sheetType, List<t_sys_grid_column_setting> cols)
        {
            var gridColumnSpec = GridColumnSpecFactory.CreateGridColumnSpec(gridFlag, sheetType);
            if (gridColumnSpec == null) return;
            gridColumnSpec.Spec(cols);
        }

        /// <summary>
        /// Lists the reference items set up for a menu, each joined to its name, type and field. If
        /// the operator has no saved choice for the menu, every item is shown; otherwise only the
        /// saved refer numbers are shown. An exception in the first query returns an empty list,
        /// and one in the second returns the items with isShow false.
        /// </summary>
        public List<ReferenceColumnDTO> LoadDefaultReferenceColumns(string menu_id, string CurrentOperId)
        {
            List<ReferenceColumnDTO> retData = new List<ReferenceColumnDTO>();
            try
            {
                retData = Repository.t_sys_sheet_referinfomenuset.Join(Repository.t_sys_sheet_referinfolist,
                                                                        q => q.refer_no,
                                                                        l => l.refer_no,
                                                                        (q, l) => new { q, l }).
                                                      Where (p =>p.q.menu_id == menu_id).
                                                      Select(p => new ReferenceColumnDTO   
                                                      {
                                                          refer_no = p.q.refer_no,
                                                          refer_name = p.l.refer_name,
                                                          refer_type = p.l.refer_type,
                                                          isShow = false,
                                                          field = p.l.field
                                                      }).ToList();
                // These are the saved choice rows for this menu and operator; an empty set is the
                // default state and means show all.
                var referOpers = Repository.t_sys_sheet_referinfooperset.Where(t => t.menu_id == menu_id && t.oper_id == CurrentOperId).Select(t => t.refer_no).ToList();
                if (referOpers.Count == 0)
                {
                    foreach (var config in retData)
                    {
                        config.isShow = true;
                    }
                }
                else
                {
                    foreach (var config in retData)
                    {
                        if (referOpers.Contains(config.refer_no))
                        {
                            config.isShow = true;
                        }
                    }
                }
                

            }
            catch (Exception)
            {
            }
            return retData;
        }

        /// <summary>
        /// Replaces the operator's choices for the menu in one transaction: old rows are removed,
        /// one row per submitted item is added, and then everything is saved and committed. A
        /// failure rolls back and returns false with the message in err. An empty configs list
        /// removes every row, which LoadDefaultReferenceColumns then reads as show all.
        /// </summary>
        public bool SaveReferenceConfig(List<ReferenceColumnDTO> configs,string menu_id,string CurrentOperId,ref string err)
        {

            using (var trans = Repository.Database.BeginTransaction())
            {
                try
                {
                    var data = Repository.t_sys_sheet_referinfooperset.Where(t => t.menu_id == menu_id && t.oper_id == CurrentOperId).ToList();
                    if (data.Count > 0)
                    {
                        Repository.Remove(data);
                    }
                    var operReferences = new List<t_sys_sheet_referinfooperset>();
                    foreach (var col in configs)
                    {
                        var itm = new t_sys_sheet_referinfooperset();
                        itm.refer_no = col.refer_no;
                        itm.menu_id = menu_id;
                        itm.oper_id = CurrentOperId;
                        // Records the server's local time.
                        itm.oper_date = DateTime.Now;
                        operReferences.Add(itm);
                    }
                    Repository.Add(operReferences);

                    Repository.Save();
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    err = ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes the operator's rows for the menu in a transaction, which brings back the
        /// show-all default of LoadDefaultReferenceColumns.
        /// </summary>
        public bool RecoverDefaultReferenceSetting(string menuId, string CurrentOperId, ref string err)
        {

            using (var trans = Repository.Database.BeginTransaction())
            {
                try
                {
                    var data = Repository.t_sys_sheet_referinfooperset.Where(t => t.menu_id == menuId && t.oper_id == CurrentOperId).ToList();
                    if (data.Count > 0)
                    {
                        Repository.Remove(data);
                    }
                    Repository.Save();
                    trans.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    err = ex.Message;
                    return false;
                }
            }
        }

    }
}
