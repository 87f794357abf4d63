/*
 * Handles three jobs for AP sheets: the HQ agree/disagree step on an already approved sheet, and
 * importing item numbers from a spreadsheet or text file into detail rows. The agree path builds a
 * detached master from the incoming DTO, checks the stored row, chooses which approval columns to
 * write from the HQ/area settings, and saves them in a transaction before the after-agree hook and
 * DTO refresh run. The import path reads the file, looks up the listed items, builds one detail
 * per valid distinct item number, and writes rejected numbers to a downloadable Excel file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.IO;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class APAppService
    {
        #region 终止相关
        /// <summary>
        /// When a sheet is stopped, only order_status is written back to the master row.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterStopProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> properties = new List<Expression<Func<t_im_sheet_master, object>>>();
            properties.Add(e => e.order_status);
            return properties;
        }

        #endregion



        #region 新版审单相关
        /// <summary>
        /// Builds a master carrying only the keys, the time_stamp used for the concurrency check,
        /// and the approval fields, so a later partial update touches just the chosen columns.
        /// Returns null for a null DTO.
        /// </summary>
        protected t_im_sheet_master CreateAgreeOrDisagreeApproveMaster(APMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            // The confirming operator and the current time are stamped here, and approve_flag is
            // forced to Approved.
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            master.other_appr_flag = dto.other_appr_flag;
            master.other_appr_date = dto.other_appr_date;
            master.other_appr_man = dto.other_appr_man == null ? null : dto.other_appr_man.Trim();
            master.area_appr_date = dto.area_appr_date;
            master.area_appr_flag = dto.area_appr_flag;
            master.area_appr_man = dto.area_appr_man == null ? null : dto.area_appr_man.Trim();
            return master;
        }
        #region 审单
        /// <summary>
        /// Returns the refreshed DTO on success, or null with error set on a rule or save failure.
        /// It also returns null, leaving error untouched, when the login branch is not "0000" or no
        /// approval columns were selected.
        /// </summary>
        public APMasterDTO AgreeOrDisagreeSheet(string loginBranchNo, string operId, string operName, APMasterDTO mstDTO, bool isAreaOper, ref string error)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (String.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (String.IsNullOrEmpty(loginBranchNo)) throw new ArgumentNullException("loginBranchNo");

            if ("0000".Equals(loginBranchNo))
            {
                t_im_sheet_master master = CreateAgreeOrDisagreeApproveMaster(mstDTO, operId, loginBranchNo);
                var stored = this.Repository.t_im_sheet_master.FirstOrDefault(p => p.sheet_no == mstDTO.sheet_no);
                // A sheet that is not yet stored falls back to the DTO's own isApproved flag. A
                // stored sheet must already carry ApproveFlag.Approved.
                if (stored == null ? !mstDTO.isApproved : stored.approve_flag != ApproveFlag.Approved)
                {
                    error = "单据在已审核状态下才可以进行同意和不同意操作！";
                    return null;
                }

                if (!ValidateBeforeAgree(mstDTO, ref error))
                    return null;

               
                bool hqApprove = TransApprHQ;
                bool areaApprove = TransApprArea;

                List<Expression<Func<t_im_sheet_master, object>>> properties = new List<Expression<Func<t_im_sheet_master, object>>>();
                // When exactly one of the HQ or area settings is on, the area and HQ property
                // groups are both written in one step.
                if (hqApprove && !areaApprove)
                {
                    properties.AddRange(CreateAgreeOrDisAgreeAreaApproveProperties());
                    properties.AddRange(CreateAgreeOrDisAgreeHQApproveProperties());
                }
                else if (!hqApprove && areaApprove)
                {
                    properties.AddRange(CreateAgreeOrDisAgreeAreaApproveProperties());
                    properties.AddRange(CreateAgreeOrDisAgreeHQApproveProperties());
                }
                else if (hqApprove && areaApprove)
                {
                    //同时需要区域经理和总部审批
                    if (isAreaOper)
                    {
                        properties.AddRange(CreateAgreeOrDisAgreeAreaApproveProperties());
                    }
                    else
                    {
                        var m = this.Repository.t_im_sheet_master.FirstOrDefault(p => p.sheet_no == mstDTO.sheet_no);
                        if (m == null)
                        {
                            error = "此单据已被其他用户删除,请刷新重试！";
                            return null;
                        }
                        if (m.area_appr_flag != "1")
                        {
                            error = "请先进行区域经理审批，总部才可以审批！";
                            return null;
                        }
                        properties.AddRange(CreateAgreeOrDisAgreeHQApproveProperties());
                    }
                }
                if (properties.Count > 0)
                {
                    // UpdateProperties sends only the listed columns of the detached master. A
                    // changed time_stamp surfaces as OptimisticConcurrencyException and is
                    // reported as a concurrent edit.
                    using (var trans = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            Repository.UpdateProperties(master, properties);
                            Repository.Save();
                            trans.Commit();
                        }
                        catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                        {
                            trans.Rollback();
                            error = "此单据已被其它用户修改，请重新打开！";
                            return null;
                        }
                        catch (Exception ex)
                        {
                            trans.Rollback();
                            error = ex.Message;
                            return null;
                        }
                    }

                    // Runs after the commit, so a failure here returns null even though the
                    // approval columns are already saved.
                    if (!AfterAgree(master, operId, mstDTO, ref error))
                        return null;

                    DealAgreeReturnMasterDTO(mstDTO, master, operId, operName);
                    return mstDTO;
                }
            }
            
            return null;
        }


        /// <summary>
        /// 检查单据是否终止
        /// </summary>
        private bool ValidateBeforeAgree(APMasterDTO mstDTO, ref string error)
        {
            var masters = this.Repository.t_im_sheet_master.Where(master => master.sheet_no == mstDTO.sheet_no);
            if (masters.Any())
            {
                bool isStopped = "3".Equals(masters.First().order_status);
                if (isStopped)
                {
                    error = "单据已被终止,无法进行操作！";
                    return false;
                }
            }
            return true;
        }


        #endregion


        #endregion


        /// <summary>
        /// Returns an empty DTO; no master fields are copied.
        /// </summary>
        protected override APMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            APMasterDTO dto = new APMasterDTO();
            return dto;
        }

        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            return this.Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }



    



    /// <summary>
    /// Returns one detail per valid distinct item number. total is the raw row count, including a
    /// header row if one is present. Any extension other than .xls, .xlsx or .txt leaves the table
    /// null and raises the "no valid data" ArgumentException.
    /// </summary>
    public override List<APDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out int total, out string txtFilePath, string serverMapPath, out bool hasHeadCol, out string invailditems)
    {
        var result = new List<APDetailDTO>();
        total = 0;
        txtFilePath = string.Empty;
        invailditems = string.Empty;
        hasHeadCol = false;
        List<string> invaildnoclasses = new List<string>();
        List<int> invaildnoclassesrows = new List<int>();
        if (!System.IO.File.Exists(filePath))
        {
            return result;
        }

        DataTable dtExcel = null;
        if (fileExtension == ".xls" || fileExtension == ".xlsx")
        {
            dtExcel = ExcelHelper.GetDataTable(filePath, false, null, false);
        }
        else if (fileExtension == ".txt")
        {
            dtExcel = TxtHelper.GetDatatable(filePath, false);
        }
        if (dtExcel == null || dtExcel.Rows.Count == 0)
        {
            throw new ArgumentException("导入文件没有任何有效数据！");
        }

        int cols = dtExcel.Columns.Count;

        if (cols < 1)
        {
            throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
        }

        total = dtExcel.Rows.Count;

        // Item numbers come from the first column and are de-duplicated, so the later loop visits
        // each number once.
        List<string> itemNoList = dtExcel.AsEnumerable().Select(e => e[0].TryStr()).Distinct().ToList();

        string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? (dynamic)dicQueryParams["filterItemNoType"] : "";
        string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? (dynamic)dicQueryParams["requirePlace"] : "";//是否需要进销存地点库存

        //获取库存表商品信息
        IQueryable<InnerItemInfo> resultItems;
        if (string.IsNullOrEmpty(requirePlace))
        {
            resultItems = GetInQueryableItems(stockNo, currentOperId, itemNoList);
        }
        else
        {
            resultItems = GetInQueryableItemsWithPlaces(stockNo, currentOperId, itemNoList);//包含进销存地点库存
        }

        string invaliditems = String.Empty;
        GetInValidQueryableItems(resultItems, ref invaliditems);//无效的商品
        if (!String.IsNullOrWhiteSpace(invaliditems))
        {
            invailditems = invaliditems;
        }
        // Lookup failures are reported through invailditems first. The query is then narrowed to
        // valid items and to any extra filters built from the query parameters.
        resultItems = GetValidQueryableItems(resultItems);//有效的商品
        var importWhere = CreateImportDataWhereExpr(dicQueryParams);
        if (importWhere != null && importWhere.Count > 0)
        {
            foreach (var where in importWhere)
            {
                resultItems = resultItems.Where(where);
            }
        }


        DYAppService service = new DYAppService();


        #region 添加库存提示
        // Stock is fetched once for all listed items, and only when the current or target stock
        // display is enabled.
        List<KTStockModel> stockModel = new List<KTStockModel>();
        if (service.CurStockDisplay || service.TargetStockDisplay)
        {
            stockModel = service.QueryStock(currentBranchNo, stockNo, itemNoList);
        }
        #endregion
        List<InnerItemInfo> results = resultItems.ToList();
        int i = 0;
        foreach (var itemNo in itemNoList)
        {
            // i counts positions in the distinct item list, not rows in the file, so duplicates
            // shift the numbers recorded for invalid items.
            i++;

            InnerItemInfo item = GetFirstItem(itemNo, results);
            if (item == null)
            {
                // An unmatched value equal to "item_no" is treated as a header row rather than an
                // invalid item.
                if (itemNo != "item_no")
                {
                    invaildnoclasses.Add(itemNo);
                    invaildnoclassesrows.Add(i);//为了生成的excle，有这个标题
                }
                else
                {
                    hasHeadCol = true;
                }
                continue;
            }
            // filterItemNoType is matched with a substring test against combine_sta, and matching
            // items are rejected.
            if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(item.combine_sta))
            {
                invaildnoclasses.Add(itemNo);
                invaildnoclassesrows.Add(i);//为了生成的excle，有这个标题
                continue;
            }
            decimal qty = 0;
            if (cols == 2)//导入文件包含数量
            {

                // With exactly two columns, quantities of all rows whose trimmed first cell equals
                // the number are summed. For example, rows A 2, A 3 and B -1 give A 5, and B
                // becomes 0 after the clamp below. Any other column count leaves qty at 0.
                qty = dtExcel.AsEnumerable().Where(r => (r[0] + "").Trim() == itemNo).Sum(r => r[1].TryDec());
            }
            var detail = Convert2TDetailDTO(item);
            detail.real_qty = qty < 0 ? 0 : qty;
            if (service.CurStockDisplay || service.TargetStockDisplay)
            {
                // Takes the first stock entry for the item, or the type's default when none
                // matches.
                detail.my_stock = stockModel.Where(c => c.item_no == itemNo).Select(c => c.stock_qty).FirstOrDefault();
                detail.other_stock =  stockModel.Where(c => c.item_no == itemNo).Select(c => c.other_stock_qty).FirstOrDefault();
            }
            RefreshImportDetailDTO(detail);
            result.Add(detail);
        }

    // 生成错误的excel条码
        if (invaildnoclasses.Count() > 0)
        {
            // The timestamped name keeps repeated imports from overwriting each other. The file is
            // written under serverMapPath, while txtFilePath returns the path relative to
            // _exportDirName for download.
            string fileName = "InvalidItemNo_" + System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
            string path = serverMapPath;
            string fullFileName = path + "\\" + fileName;
            txtFilePath = _exportDirName + "/" + fileName;
            ExcelHelper.GenerateExcel(invaildnoclasses, invaildnoclassesrows, fullFileName);
               
        }
       return result;
        }
        }
}
