/*
 * Adds rebate sheet handling to the generic sheet service: building master and detail entities
 * from DTOs for new, updated and approved sheets, copying results back into the returned DTOs, and
 * keeping the master's sheet_amt equal to the sum of detail sale amounts. The base class drives
 * the save and approve flow and calls these overrides as hooks. The property lists returned by the
 * Get...Properties overrides name the columns written on update or approval. The remaining methods
 * serve the UI and exports: a totals footer row, print-column layout merged from defaults, stored
 * settings and per-operator settings, and rounding, naming and folder creation for Excel detail
 * exports.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Security.AccessControl;
using System.Web;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class DXAppService : BaseSheetAppService<DXMasterDTO, DXDetailDTO, DXOrderDTO, t_fm_recpay_ly_master, t_fm_recpay_ly_detail>
    {
        /// <summary>
        /// The base class receives a DXValidator instance, so its validation rules apply to sheets
        /// handled here.
        /// </summary>
        public DXAppService() : base(new DXValidator()) { }

        /// <summary>
        /// One instance per service object; used only to obtain a new sheet number (prefix "DX"
        /// plus branch) when a new master is created.
        /// </summary>
        ISheetNoService _sheetNoSrv = new SheetNoService();
        /// <summary>
        /// Consulted in LoadPrintGridColumns; when BillSummaryMode() is true the print columns are
        /// trimmed to the grid spec for "DXGrid"/"DX".
        /// </summary>
        ILYSetting _lySetSrv = new LYSetting();

        #region 设置打印次数
        /// <summary>
        /// Adds one to the master's print_num, treating a null count as 0, so the first call stores
        /// 1; the change is saved at once.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            var master = Repository.t_fm_recpay_ly_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            master.print_num = (master.print_num ?? 0) + 1;
            Repository.SaveChanges();
        }
        #endregion

        #region 私有方法

        protected override DXMasterDTO GetMasterDTO(t_fm_recpay_ly_master master)
        {
            return new DXMasterDTO();
        }



        /// <summary>
        /// Merges detail rows that share branch_name and item_no into one row. Quantities and
        /// amounts are summed, tax is averaged, and other fields come from the first row of the
        /// group. The rate is recomputed from the totals rather than averaged. For example, rows
        /// with sale 100/sup 5 and sale 300/sup 15 give sup_ly_rate 20 / 400 = 0.05. A zero sale
        /// total gives rate 0, which avoids a division by zero. Results are ordered by the first
        /// flow_id of each group.
        /// </summary>
        private List<DXDetailDTO> getSummaryDetailGroups(List<DXDetailDTO> lst)
        {
            var groups = lst.GroupBy(a => new { a.branch_name, a.item_no });
            var lstdto = groups.Select(p => new DXDetailDTO
            {
                flow_id = p.Select(c => c.flow_id).FirstOrDefault(),
                row_id = p.Select(c => c.row_id).FirstOrDefault(),
                sheet_no = p.Select(c => c.sheet_no).FirstOrDefault(),
                item_no = p.Key.item_no,
                item_name = p.Select(c => c.item_name).FirstOrDefault(),
                item_subno = p.Select(c => c.item_subno).FirstOrDefault(),
                sale_qty = p.Sum(c => c.sale_qty),
                sale_amount = p.Sum(c => c.sale_amount),
                branch_no = p.Select(c => c.branch_no).FirstOrDefault(),
                branch_name = p.Key.branch_name,
                sup_ly_amount = p.Sum(c => c.sup_ly_amount),
                tax = p.Average(c => c.tax),
                tax_amount = p.Sum(c => c.tax_amount),
                sup_ly_rate = p.Sum(c => c.sale_amount) == 0 ? 0 : p.Sum(c => c.sup_ly_amount) / p.Sum(c => c.sale_amount),
            }).OrderBy(p => p.flow_id).ToList();

            return lstdto;
        }
        #endregion

        /// <summary>
        /// These three columns are the ones CreateApproveMaster fills beyond the sheet keys.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_recpay_ly_master, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_fm_recpay_ly_master, object>>> {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        #region 计算合计栏显示的属性
        /// <summary>
        /// 计算合计栏显示的属性
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<DXDetailDTO> GetFooterDTO(List<DXDetailDTO> details)
        {
            // Always returns exactly one row. With null or empty details it is a bare row labelled
            // "合计" with no totals.
            List<DXDetailDTO> footer = new List<DXDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sale_qty = Convert.ToDecimal(0);
                decimal sale_amout = Convert.ToDecimal(0);
                decimal sup_ly_amount = Convert.ToDecimal(0);
                decimal tax_amount = Convert.ToDecimal(0);
                // Null values count as 0, so rows with sale_qty 2 and null give a footer sale_qty
                // of 2. Only these four columns are totalled.
                foreach (var detail in details)
                {
                    sale_qty += detail.sale_qty ?? Convert.ToDecimal(0);
                    sale_amout += detail.sale_amount ?? Convert.ToDecimal(0);
                    sup_ly_amount += detail.sup_ly_amount ?? Convert.ToDecimal(0);
                    tax_amount += detail.tax_amount ?? Convert.ToDecimal(0);
                }
                DXDetailDTO dto = new DXDetailDTO();
                dto.item_no = "合计";
                dto.sale_qty = sale_qty;
                dto.sale_amount = sale_amout;
                dto.sup_ly_amount = sup_ly_amount;
                dto.tax_amount = tax_amount;
                footer.Add(dto);
            }
            if (footer.Count == 0)
            {
                DXDetailDTO dto = new DXDetailDTO();
                dto.item_no = "合计";
                footer.Add(dto);
            }
            return footer;
        }
        #endregion

        #region 删除单据
        /// <summary>
        /// 重写删除单据功能
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // Both the master lookup and the detail match below use the trimmed number.
            sheetNo = sheetNo.Trim();
            //返利明细表的sheetNo 有空格，导致删除返利主表信息时，并未删除返利单明细信息 a.删除返利单主表信息 b.删除返利单明细信息
            var master = Repository.t_fm_recpay_ly_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            // Nothing is written until SaveChanges, so the master and detail removals are saved
            // together.
            Repository.t_fm_recpay_ly_master.Remove(master);

            // ToList loads every detail row first, so the Trim comparison runs in memory instead
            // of in the database query.
            var model = Repository.t_fm_recpay_ly_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_recpay_ly_detail.RemoveRange(model);

            // Returns false when no row was affected. The error string is only set when the master
            // is missing.
            return Repository.SaveChanges() > 0;
        }
        #endregion

        #region 新单保存
        protected override void BeforeNewSave(t_fm_recpay_ly_master master, List<t_fm_recpay_ly_detail> details, string operId, string branchNo)
        {
            // The base hook runs first; whatever sheet_amt the master carried, including the DTO
            // value copied in CreateNewMaster, is then replaced by the detail total.
            base.BeforeNewSave(master, details, operId, branchNo);
            // 计算单据合计数量/金额
            var sheetAmt = Convert.ToDecimal(0);
            // Null sale amounts count as 0. Details of 100, null and 50 give a sheet_amt of 150.
            foreach (var detail in details)
            {
                sheetAmt = sheetAmt + (detail.sale_amount ?? Convert.ToDecimal(0));
            }
            master.sheet_amt = sheetAmt;
        }
        /// <summary>
        /// 构建新增DXMaster
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_fm_recpay_ly_master CreateNewMaster(DXMasterDTO dto, string operId, string branchNo)
        {
            // Returns null when no DTO is given, and no master is built.
            if (dto == null)
                return null;
            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master()
            {
                memo = dto.memo,
                sup_no = dto.sup_no,//供应商编号
                approve_flag = ApproveFlag.NotApproved,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                com_flag = "0",
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("DX", branchNo),
                trans_no = "DX",
                branch_flag = branchNo,
                other2 = branchNo,
                num1 = dto.num1,
                num2 = dto.num2,
                notax_amt = dto.notax_amt,
                tax_amt = dto.tax_amt,
                withtax_amt = dto.withtax_amt,
                get_amt = dto.get_amt,
                get_amt_sub1 = 0,
                get_amt_sub2 = 0,
                get_amt_sub3 = 0,
                sub_amt = dto.sub_amt ?? 0,
                sheet_amt = dto.sheet_amt,
                branch_no = dto.branch_no,//分公司编号
                start_date = dto.start_date,
                end_date = dto.end_date,
                sum_amount = dto.sum_amount,
                create_date = DateTime.Now,
                create_operid = dto.oper_id//操作员编号
            };

            return master;
        }

        /// <summary>
        /// 处理新增后输出的MasterDTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(DXMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {

            // Copies back the values produced during save, such as the generated number and the
            // recomputed sheet_amt. This lets the caller see the stored sheet without reloading
            // it.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.sup_no;
        }

        #endregion

        #region 修改单据

        /// <summary>
        /// 处理修改后输出的MasterDTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(DXMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Unlike the new-sheet version, sup_no is not copied back.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override t_fm_recpay_ly_master CreateUpdateMaster(DXMasterDTO dto, string operId, string branchNo)
        {
            // Builds a detached master from the DTO. Approval state is reset to NotApproved.
            // branch_flag comes from the caller's branch rather than the DTO.
            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master()
            {
                sheet_no = dto.sheet_no,
                branch_flag = branchNo,//分公司编号
                memo = dto.memo,
                sup_no=dto.sup_no,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
                get_amt = dto.get_amt,
                sheet_amt = dto.sheet_amt,
                notax_amt = dto.notax_amt,
                sub_amt = dto.sub_amt,
                branch_no=dto.branch_no
            };

            return master;
        }
        /// <summary>
        /// 创建明细表对象
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_fm_recpay_ly_detail CreateDetail(string sheetNo, DXDetailDTO dto)
        {
            // Detail rows take the master's sheet number passed in, not the DTO's. num1 and num2
            // are always reset to 0.
            var detail = new t_fm_recpay_ly_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                oper_date = dto.oper_date,
                item_no = dto.item_no,
                branch_no = dto.branch_no,
                sale_qty = dto.sale_qty,
                sale_amount = dto.sale_amount,
                ac_amount = dto.ac_amount,
                sup_ly_rate = dto.sup_ly_rate,
                sup_ly_amount = dto.sup_ly_amount,
                tax = dto.tax,
                num1 = 0,
                num2 = 0
            };

            return detail;
        }
        /// <summary>
        /// 成员修改_明细表属性，
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_ly_detail, object>>> GetDetailUpdateProperties()
        {
            // Only these six detail columns are listed for update. Item, branch, row and flow
            // identifiers are not among them.
            return new List<Expression<Func<t_fm_recpay_ly_detail, object>>>()
            {
                e => e.sale_qty,
                e => e.sale_amount,
                e => e.ac_amount,
                e => e.sup_ly_rate,
                e => e.sup_ly_amount,
                e => e.tax
            };
        }
        /// <summary>
        /// 成员修改_主表属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_ly_master, object>>> GetMasterUpdateProperties()
        {
            // sup_no, branch_no and approve_flag are set in CreateUpdateMaster but do not appear
            // in this list.
            return new List<Expression<Func<t_fm_recpay_ly_master, object>>>()
            {
                e => e.branch_flag,
                e => e.memo,
                e => e.sheet_amt,
                e => e.get_amt,
                e => e.sub_amt,
                e => e.notax_amt,
                e => e.oper_id,
                e=>e.oper_date
            };           
         }

        protected override void BeforeUpdateSave(t_fm_recpay_ly_master master, List<t_fm_recpay_ly_detail> details, List<t_fm_recpay_ly_detail> addedDetails, List<t_fm_recpay_ly_detail> deletedDetails, List<t_fm_recpay_ly_detail> updatedDetails, string operId, string branchNo)
        {
            // Same total rule as for new sheets. The sum runs over the full details list, not only
            // the added or updated rows.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            var sheetAmt = Convert.ToDecimal(0);
            // 计算单据合计数量/金额

            foreach (var detail in details)
            {
                sheetAmt = sheetAmt + (detail.sale_amount ?? Convert.ToDecimal(0));
            }
            master.sheet_amt = sheetAmt;
        }

        #endregion

        #region 审核单据
        protected override t_fm_recpay_ly_master CreateApproveMaster(DXMasterDTO dto, string operId, string branchNo)
        {

            if (dto == null)
                return null;
            // Only the keys and the approval fields are filled. confirm_man is the approving
            // operator and work_date is the current server time.
            t_fm_recpay_ly_master master = new t_fm_recpay_ly_master()
            {
                sheet_no = dto.sheet_no,
                branch_flag = dto.branch_flag,
                sup_no = dto.sup_no,//供应商编号
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                branch_no = dto.branch_no,
                work_date=DateTime.Now,
                approve_flag = ApproveFlag.Approved,
            };
            return master;
        }

        protected override void DealApproveReturnMasterDTO(DXMasterDTO mstDTO, t_fm_recpay_ly_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            // confirm_man and confirm_manName come from the caller's operator, and isApproved is
            // set unconditionally.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion

        #region 打印控制
        /// <summary>
        /// 获取打印字段
        /// </summary>
        /// <param name="page_id"></param>
        /// <param name="temp_no"></param>
        /// <param name="menuId"></param>
        /// <param name="newIndex"></param>
        /// <param name="oldIndex"></param>
        /// <param name="operId"></param>
        /// <returns></returns>

        public IList<PrintGridColumnDTO> LoadPrintGridColumns(string page_id, decimal temp_no, string menuId, string newIndex, string oldIndex, string operId)
        {

            // Starts from a copy of the default columns for the page, so the shared defaults are
            // not changed by the overrides below.
            var defaultCols = Col.PrintDefaultTemplates.CloneDefaultColumns(page_id);
            var dbCols = LoadPrintGridColumns(temp_no, page_id);
           
            DealItemAdditionalProps(page_id, temp_no, defaultCols);
            //处理数据库里的列
            foreach (var col in dbCols)
            {

                var defaultCol = defaultCols.FirstOrDefault(e => e.field == col.field);
                if (defaultCol == null)
                    continue;
                defaultCol.temp_no = col.temp_no;
                defaultCol.hidden = col.hidden;
                defaultCol.title = col.title;
                defaultCol.width = col.width;
                defaultCol.orderIndex = col.orderIndex;
            }
            // Per-operator settings for the menu are applied after the stored template, so they
            // win on title, width and hidden.
            if (!string.IsNullOrEmpty(menuId))
            {
                var oldCols = LoadOldSettingCols(menuId, operId);
                foreach (var col in oldCols)
                {
                    var defaultCol = defaultCols.FirstOrDefault(e => e.field == col.field);
                    if (defaultCol == null)
                        continue;
                    defaultCol.title = col.title;
                    defaultCol.hidden = col.hidden;
                    defaultCol.width = col.width;
                    // newIndex and oldIndex are local string copies. They grow as "field:index-"
                    // pairs, such as "qty:3-", and are not returned.
                    newIndex += col.field + ":" + defaultCol.orderIndex + "-";
                    oldIndex += col.field + ":" + col.orderIndex + "-";
                    // Positive indexes shift down by one, so a saved 3 becomes 2, while 0 or null
                    // are kept as they are. The list is re-sorted only when a menuId was given.
                    defaultCol.orderIndex = (col.orderIndex ?? 0) > 0 ? col.orderIndex - 1 : col.orderIndex;
                }
                defaultCols = defaultCols.OrderBy(e => e.orderIndex).ToList();

            }

            if (_lySetSrv.BillSummaryMode())
                DealGridColumnSpec("DXGrid", "DX", defaultCols);

            return defaultCols;
        }

        /// <summary>
        /// Builds a field list from the columns and lets the spec from GridColumnSpecFactory act on
        /// it. Any column whose field no longer appears in that list is then removed from cols in
        /// place. If the factory returns null, cols are left unchanged.
        /// </summary>
        private void DealGridColumnSpec(string gridFlag,string sheetType, List<PrintGridColumnDTO> cols)
        {
            var fieldSetting = new List<t_sys_grid_column_setting>();
            foreach (var col in cols)
            {
                var i = col;
                fieldSetting.Add(new t_sys_grid_column_setting {
                    field = i.field,
                });
            }
            var spec = GridColumnSpecFactory.CreateGridColumnSpec(gridFlag, sheetType);
            if (spec == null) return;
            spec.Spec(fieldSetting);
            var fields = fieldSetting.Select(i => i.field).ToList();
            // The removal candidates are collected with ToList first, so cols is not changed while
            // it is being enumerated.
            var colist = cols.Where(i => !fields.Contains(i.field)).ToList();
            foreach (var col in colist)
            {
                var i = col;
                cols.Remove(i);
            }
        }
        #endregion
        #region 明细导出
        /// <summary>
        /// 重构DataTable
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dt">返回的数据信息</param>
        /// <param name="error">异常信息</param>
        /// <returns></returns>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, List<DXDetailDTO> lst, ref string error)
        {

            //单据编号为空的情况
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            //获取明细表信息
            var details = GetDetailBySheetNo(sheetNo.Trim());
            // The database rows only decide whether the sheet has details. The rows merged into dt
            // come from the lst argument.
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            // Merge appends the converted rows to whatever dt already holds. The row count check
            // therefore counts existing rows too.
            dt.Merge(lst.ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 根据单据号获取detail信息
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public List<t_fm_recpay_ly_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Matches sheet_no exactly, with no Trim, unlike the detail match in DeleteSheet.
            return Repository.t_fm_recpay_ly_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }
        /// <summary>
        /// 根据配置获取报表文件名
        /// </summary>
        /// <returns>返回表名</returns>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var fileName = string.Empty;
            // A sheet number " DX01 " gives "DX01_ItemDetails_" followed by the timestamp and
            // ".xls". A blank number leaves out the prefix and underscore.
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                fileName += sheetNo.Trim() + "_";
            }

            //查询时间后面放
            fileName += "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
            return fileName;
        }
        protected static readonly string _exportDirName = "ExportFiles";

        /// <summary>
        /// 根据配置生成导出文件目录
        /// </summary>
        /// <returns></returns>
        public virtual string GenerateExportDir()
        {
            // Needs a current HTTP request, because the path is resolved from the application root
            // through HttpContext.Current.
            var dir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);

            // Permissions are set only when the folder is first created. An existing folder keeps
            // its current access rules.
            if (!Directory.Exists(dir))
            {
                DirectoryInfo dirObj = Directory.CreateDirectory(dir);
                DirectorySecurity dirSecurity = new DirectorySecurity();
                // With ContainerInherit and InheritOnly, the Modify right for IIS_IUSRS is
                // inherited by subfolders and does not apply to this folder itself.
                dirSecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dirObj.SetAccessControl(dirSecurity);
            }

            return dir;
        }
        /// <summary>
        /// 转换成导出的dto数据
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public virtual List<DXDetailDTO> Convert2DTO(List<DXDetailDTO> dto)
        {
            // Rounds each row in place: rate to 4 places, amounts and quantity to 2, halves away
            // from zero. For example, 0.12345 becomes 0.1235 and 2.005 becomes 2.01.
            // Convert.ToDecimal turns null into 0, so null values come back as 0.
            try
            {
                dto.ForEach(t =>
                {
                    t.sup_ly_rate = Math.Round(Convert.ToDecimal(t.sup_ly_rate), 4, MidpointRounding.AwayFromZero); ;
                    t.sup_ly_amount = Math.Round(Convert.ToDecimal(t.sup_ly_amount), 2, MidpointRounding.AwayFromZero); ;
                    t.sale_qty = Math.Round(Convert.ToDecimal(t.sale_qty), 2, MidpointRounding.AwayFromZero); ;
                    t.tax_amount = Math.Round(Convert.ToDecimal(t.tax_amount), 2, MidpointRounding.AwayFromZero); ;
                    t.sale_amount = Math.Round(Convert.ToDecimal(t.sale_amount), 2, MidpointRounding.AwayFromZero); ;
                });
            }
            catch (Exception)
            {
            }


            return dto;
        }
        #endregion
    }
}
