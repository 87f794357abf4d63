/*
 * Runs the CP sheets, each a t_fm_recpay_gx_master header with t_fm_recpay_detail rows, by
 * overriding hooks declared by BaseSheetAppService. The overrides turn front-end DTOs into
 * entities for new, updated and approved sheets, copy the detail sheet_amt total and pay_way onto
 * the data before saving, choose which columns get written, and fill the DTO returned after each
 * save. An update deletes the sheet's stored detail rows and inserts the current ones rather than
 * patching them. The class also reads supplier data, builds one-row footer totals for grids, runs
 * raw SQL for payable and stock amounts, and writes Excel exports under the site's ExportFiles
 * folder, returning a relative download path.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Security.Principal;
using CPOrderDTO = EVMETOR.ESHOP5.Application.Bas.CPOrderDTO;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class CPAppService : BaseSheetAppService<CPMasterDTO, CPDetailDTO, CPOrderDTO, t_fm_recpay_gx_master, t_fm_recpay_detail>
    {
        /// <summary>
        /// Creates the sheet number given to each new sheet in CreateNewMaster; set once in the
        /// constructor and reused.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;

        /// <summary>
        /// The CPValidator passed to the base constructor is the validator this service is built
        /// with; both services are created here, so each instance owns its own copies.
        /// </summary>
        public CPAppService()
            : base(new CPValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// 获取单位资料
        /// </summary>
        /// <param name="sup_no">区分码</param>
        /// <returns></returns>
        public CPMasterDTO GetSupInfo(string sup_no)
        {
            // Looks up the supplier or customer by exact supcust_no; the first match is used if
            // several rows share the code.
            var supInfo = Repository.t_bd_supcust_info
                .FirstOrDefault(x => x.supcust_no == sup_no);

            // When no supplier matches, the caller still gets an empty DTO rather than null, so it
            // can read fields without a null check.
            var tt = new CPMasterDTO();
            if (supInfo != null)
            {
                // An empty or null other2 on the supplier gives the default pay_way "PTB"; any
                // other value is passed through unchanged.
                tt.pay_way = string.IsNullOrEmpty(supInfo.other2) ? "PTB" : supInfo.other2;
                tt.sup_acct_back = supInfo.sup_acct_back;
                tt.sup_acct_no = supInfo.sup_acct_no;
                tt.sup_addr = supInfo.sup_addr;
                tt.sup_tax_no = supInfo.sup_tax_no;
                tt.sup_fax = supInfo.sup_fax;
                tt.sup_tel = supInfo.sup_tel;
            }

            return tt;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool SaveUpdate(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Runs first because it copies pay_way into each row's coin_no and writes the detail
            // total into master.sheet_amt; the rows inserted and the master columns written below
            // carry those values.
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            string sheetNo = master.sheet_no;
            // Every stored detail row of the sheet is removed first, so the rows in details
            // can be re-inserted without colliding with earlier rows of the same sheet. The stored
            // sheet_no is trimmed before comparing, so padded values still match.
            var old = Repository.t_fm_recpay_detail.Where(x => x.sheet_no.Trim() == sheetNo).ToList();
            if (old != null && old.Count > 0)
            {
                Repository.Remove(old);
                Repository.Save();
            }

            // After this step the sheet holds exactly the rows in details. Nothing from
            // updatedDetails or deletedDetails is written separately here.
            if (details != null && details.Count > 0)
            {
                Repository.Add(details);
                Repository.Save();
            }

            // The master here is a new object from CreateUpdateMaster, not a loaded row, so only
            // the columns named in GetMasterUpdateProperties are written to the stored sheet; the
            // third Save commits them.
            var properties = GetMasterUpdateProperties();
            Repository.UpdateProperties(master, properties);
            Repository.Save();

            return true;
        }

        /// <summary>
        /// Returns true for every CP sheet, so any printing that reads this flag is told to hide
        /// detail rows.
        /// </summary>
        public override bool SheetPrtHideDetail
        {
            get { return true; }
        }

        /// <summary>
        /// 将主表t_fm_recpay_gx_master转成DTO
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override CPMasterDTO GetMasterDTO(t_fm_recpay_gx_master master)
        {
            // Returns a new CPMasterDTO with every field at its default; none of the master's
            // values are copied into it.
            return new CPMasterDTO();
        }

        /// <summary>
        /// 审核的时候更新主表要更新哪些col
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_gx_master, object>>> GetMasterApproveProperties()
        {
            // Names the three columns written when a sheet is approved; they match the fields
            // CreateApproveMaster fills (approve_flag, confirm_man, work_date).
            return new List<Expression<Func<t_fm_recpay_gx_master, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        /// <summary>
        /// 获取表尾合计DTO
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<CPDetailDTO> GetFooterDTO(List<CPDetailDTO> details)
        {
            // Always returns exactly one footer row labelled 合计, whether or not details has rows.
            var dtos = new List<CPDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal should_amt=0;
                decimal already_amt = 0;
                decimal not_amt = 0;
                decimal sheet_amt = 0;
                decimal other_amt = 0;

                // Sums each amount column over all rows. Example: two rows with should_amt 100 and
                // 40 and already_amt 30 and 0 give a footer should_amt of 140 and already_amt of
                // 30.
                foreach (var v in details)
                {
                    should_amt = should_amt + v.should_amt;
                    already_amt = already_amt + v.already_amt;
                    not_amt = not_amt + v.not_amt;
                    sheet_amt = sheet_amt + v.sheet_amt;
                    other_amt = other_amt + v.other_amt;
                }

                var tt = new CPDetailDTO();
                tt.voucher_no = "合计";
                tt.should_amt = should_amt;
                tt.already_amt = already_amt;
                tt.not_amt = not_amt;
                tt.sheet_amt = sheet_amt;
                tt.other_amt = other_amt;
                dtos.Add(tt);
            }

            // 如果sheets没有值, 创建一个空DTO用作后边put row id flow id到表尾
            if (dtos.Count == 0)
            {
                // With a null or empty list the footer row carries only the label, and every
                // amount keeps its default value.
                var tt = new CPDetailDTO();
                tt.voucher_no = "合计";
                dtos.Add(tt);
            }

            return dtos;
        }

        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The sheet number is trimmed before the header lookup, which compares it exactly with
            // the stored sheet_no.
            sheetNo = sheetNo.Trim();
            var sheet = Repository.t_fm_recpay_gx_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            Repository.t_fm_recpay_gx_master.Remove(sheet);

            // Every detail row is loaded with ToList before filtering, so the Trim comparison runs
            // in memory and matches stored sheet numbers that carry padding.
            var details =
                Repository.t_fm_recpay_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_recpay_detail.RemoveRange(details);

            // Header and detail removals are committed in one SaveChanges; the result is true when
            // at least one row was affected.
            return Repository.SaveChanges() > 0;
        }

        /// <summary>
        /// 保存新单据前，子类可对master/details做些自定义处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeNewSave(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            // The base handling runs before the CP-specific steps below.
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? sheet_amt = 0;
            // Each row's coin_no takes the master's pay_way, and sheet_amt values are summed with
            // null counted as zero. Example: rows of 50, null and 20 give a master sheet_amt of
            // 70.
            foreach (var v in details)
            {
                v.coin_no = master.pay_way;
                sheet_amt = sheet_amt + v.sheet_amt.GetValueOrDefault();
            }
            master.sheet_amt = sheet_amt;
        }

        /// <summary>
        /// 创建一个完整的新单据主表对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_fm_recpay_gx_master CreateNewMaster(CPMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields null instead of a master object.
            if (dto == null)
                return null;
            var master = new t_fm_recpay_gx_master();

            #region BaseSheetMaster 字段
            master.memo = dto.memo;
            #endregion

            master.sup_no = dto.sup_no;
          

            // A new sheet always starts not approved, whatever the DTO says.
            master.approve_flag = ApproveFlag.NotApproved;

            #region BaseSheetMaster 字段
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;
            #endregion
            // The sheet number comes from the sheet number service with the fixed prefix "CP" and
            // the current branch, so the DTO's sheet_no is not used for new sheets.
            master.sheet_no = _sheetNoSrv.GetSheetNo("CP", branchNo);
            master.trans_no = "CP";
            master.branch_flag = branchNo;
            // branch_flag and other2 both get the operator's current branch, while branch_no comes
            // from the DTO.
            master.other2 = branchNo;
            master.pay_way = dto.pay_way;
            master.com_flag = "0";
            // Every amount and count field starts at zero; BeforeNewSave sets sheet_amt to the
            // detail total.
            master.num1 = 0;
            master.num2 = 0;
            master.notax_amt = 0;
            master.tax_amt = 0;
            master.withtax_amt = 0;
            master.get_amt = 0;
            master.get_amt_sub1 = 0;
            master.get_amt_sub2 = 0;
            master.get_amt_sub3 = 0;
            master.sub_amt = 0;
            master.sheet_amt = 0;
            // create_date takes the server's local time when the object is built, and
            // create_operid the DTO's operator.
            master.create_date = DateTime.Now;
            master.create_operid = dto.oper_id;
            master.branch_no = dto.branch_no;
            master.spare_amt = dto.spare_amt;

            return master;
        }

        /// <summary>
        /// 保存新单据后创建返回DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <returns></returns>
        protected override void DealNewReturnMasterDTO(CPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the generated sheet number and the saved values back into the DTO given to
            // the caller after a new save, together with the operator passed in.
            mstDTO.sheet_no = master.sheet_no;
            
            #region BaseSheetMaster
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            #endregion
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.sup_no = master.sup_no;
        }

        /// <summary>
        /// 更新单据后 创建返回DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <returns></returns>
        protected override void DealUpdateReturnMasterDTO(CPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Unlike the return after a new save, this one does not copy pay_way or sup_no back
            // into the DTO.
            mstDTO.sheet_no = master.sheet_no;
            #region BaseSheetMaster
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            #endregion
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 创建用于更新的主表对象 
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_fm_recpay_gx_master CreateUpdateMaster(CPMasterDTO dto, string operId, string branchNo)
        {
            // Builds a fresh object keyed only by sheet_no; SaveUpdate writes just the columns
            // listed in GetMasterUpdateProperties from it.
            var master = new t_fm_recpay_gx_master();
            #region BaseSheetMaster 字段
            master.sheet_no = dto.sheet_no;
            // branch_flag is taken from the operator's current branch, not from the DTO.
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            #endregion

            master.sup_no = dto.sup_no;
            master.pay_way = dto.pay_way;
            master.oper_id = dto.oper_id;
            master.oper_date = dto.oper_date;
            master.time_stamp = dto.time_stamp;
            // 单据保存后审核状态为未审核
            master.approve_flag = ApproveFlag.NotApproved;
            // spare_amt is copied from the DTO and is one of the columns SaveUpdate writes.
            master.spare_amt = dto.spare_amt;
            return master;
        }

        /// <summary>
        /// 在前台dto的基础上创建需要保存的sheet detail（比如子类可能自定义了detail 需要子类来创建各自定义的自dto）
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, CPDetailDTO dto)
        {

            // The DTO's sheet_amt fills both sheet_amt and sheet_amt_native, and its memo is
            // stored in other1.
            var detail = new t_fm_recpay_detail

            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                sheet_amt = dto.sheet_amt,
                sheet_amt_native = dto.sheet_amt,
                other1 = dto.memo,
                other2 = dto.other2,
                other3 = dto.other3,
                chr_selected = dto.chr_selected,
                other_amt = dto.other_amt,
                num1 = dto.num1,
                num2 = dto.num2
            };

            return detail;
        }

        /// <summary>
        /// 更新明细行的时候更新哪些col
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            // Names the detail columns written when single detail rows are updated through the
            // column-list path.
            return new List<Expression<Func<t_fm_recpay_detail, object>>>
            {
                e => e.sheet_amt,
                e => e.sheet_amt_native,
                e => e.other1,
                e => e.other_amt
            };
        }

        /// <summary>
        /// 更新单据的时候更新主表要更新哪些col
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_fm_recpay_gx_master, object>>> GetMasterUpdateProperties()
        {
            // Each listed column is written from the object built by CreateUpdateMaster, except
            // sheet_amt, which BeforeUpdateSave sets from the details.
            return new List<Expression<Func<t_fm_recpay_gx_master, object>>>
            {
                e => e.branch_flag,
                e => e.memo,
                e => e.other1,
                e => e.sheet_amt,
                e => e.pay_way,
                e => e.oper_id,
                e => e.oper_date,
                e => e.spare_amt
            };
        }


        /// <summary>
        /// 更新单据之前一些自定义处理(先执行基类的处理再执行自己的处理)
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeUpdateSave(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            // Runs the base handling first, then the CP steps below.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            // The total uses nullable addition without GetValueOrDefault, so under C# lifted
            // operators one row with a null sheet_amt makes master.sheet_amt null. Example: 50,
            // null and 20 give null here, while BeforeNewSave gives 70.
            decimal? sheet_amt = 0;
            foreach (var v in details)
            {
                v.coin_no = master.pay_way;
                
                sheet_amt = sheet_amt + v.sheet_amt;
            }
            master.sheet_amt = sheet_amt;
        }

        /// <summary>
        /// 创建主表对象 用于审核
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_fm_recpay_gx_master CreateApproveMaster(CPMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields null instead of an approve object.
            if (dto == null)
                return null;
            var master = new t_fm_recpay_gx_master();

            #region BaseSheetMaster 字段
            master.sheet_no = dto.sheet_no;
            // Unlike the update path, branch_flag here comes from the DTO rather than the
            // operator's branch.
            master.branch_flag = dto.branch_flag;
            master.pay_way = dto.pay_way;
            master.sup_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            #endregion
            // The approving operator and the server's local time become confirm_man and work_date,
            // the columns GetMasterApproveProperties lists.
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            //审核后的审核状态为已审核
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        /// <summary>
        /// 保存审核后单据 创建返回DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <returns></returns>
        protected override void DealApproveReturnMasterDTO(CPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Fills the approval result into the caller's DTO and sets isApproved so the caller
            // sees the sheet as approved.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 将明细列表合并到导出DataTable
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="dt">_exportDataTable</param>
        /// <param name="lst">明细DTO列表</param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, List<CPDetailDTO> lst, ref string error)
        {
            // A blank or whitespace-only sheet number fails with a message before any query runs.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            // The stored detail rows serve only as a check that the sheet has details; the rows
            // merged into dt come from lst.
            var details = GetDetailBySheetNo(sheetNo.Trim());
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            // Merge adds the rows of lst, converted with ToDataTable, into the existing table dt.
            dt.Merge(lst.ToDataTable());

            // Fails when the merged table still has no rows, for example when lst was empty and dt
            // had none before.
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }

        public List<t_fm_recpay_detail> GetDetailBySheetNo(string sheetNo)
        {

            // Compares sheet_no exactly, without trimming stored values as SaveUpdate and
            // DeleteSheet do.
            return Repository.t_fm_recpay_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }
        /// <summary>
        /// 生成导出文件名
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns></returns>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = string.Empty;
            // The trimmed sheet number leads the file name when present, with invalid file name
            // characters replaced by underscores.
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                fileName += ToFileNamePart(sheetNo.Trim()) + "_";
            }

            // Example: sheet number CP0001 gives "CP0001_ItemDetails_" followed by the current
            // time in yyyy-MM-dd_HHmmss format and ".xls".
            fileName += "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
            return fileName;
        }

        /// <summary>
        /// 生成导出文件路径
        /// </summary>
        /// <returns></returns>
        public virtual string GenerateExportDir()
        {
            // Maps the export folder under the web application root; this needs a current
            // HttpContext, so it works only inside a web request.
            string exportDir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            if (!Directory.Exists(exportDir))
            {
                // The access rule is added only when the folder is created here; an existing
                // folder keeps its permissions.
                DirectoryInfo di = Directory.CreateDirectory(exportDir);
                DirectorySecurity dc = new DirectorySecurity();
                // With ContainerInherit and InheritOnly, the Modify rule for IIS_IUSRS applies to
                // subfolders created inside the export folder, not to the folder itself or to
                // files directly in it.
                dc.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify
                    , InheritanceFlags.ContainerInherit
                    , PropagationFlags.InheritOnly, AccessControlType.Allow));

                di.SetAccessControl(dc);
            }

            return exportDir;
        }
        /// <summary>
        /// 查询应付款
        /// </summary>
        /// <param name="supcust_no">供应商</param>
        /// <param name="branch_no">分店</param>
        /// <param name="beginDate">开始日期</param>
        /// <param name="endDate">结束日期</param>
        /// <param name="stock_amt">应付库存金额</param>
        /// <param name="in_amt">应付进货金额</param>
        private void GetHideFuncAmt(string supcust_no, string branch_no, DateTime? beginDate, DateTime? endDate, ref decimal stock_amt, ref decimal in_amt)
        {
            // Sums the stock cost_amt for RO and PI purchase lines whose sheet has no payment flow
            // row, or one that is unchecked and not yet paid; {0} receives the extra filters built
            // below.
            string pch = @"SELECT isnull(SUM( stock.cost_amt ),0) FROM  dbo.t_pm_sheet_master m  INNER JOIN dbo.t_pm_sheet_detail d ON m.sheet_no=d.sheet_no INNER JOIN dbo.t_bd_item_info bd ON d.item_no=bd.item_no INNER JOIN dbo.t_im_branch_stock stock ON stock.branch_no = m.branch_no AND stock.item_no = bd.item_no left JOIN t_fm_recpay_flow pay ON pay.voucher_no=m.sheet_no WHERE  m.trans_no IN ('RO','PI') AND (ISNULL(pay.check_flag,'0') ='0')  AND ( ISNULL(pay.paid_sheetno,'')='' )  {0} ";
            StringBuilder inSqlWhere = new StringBuilder();
            // Each query gets its own SqlParameter objects, because one SqlParameter cannot belong
            // to two parameter collections at once.
            List<SqlParameter> inParams = new List<SqlParameter>();

            // Sums valid_price times real_qty, counting PI lines as positive and RO lines as
            // negative, with the same joins and unpaid conditions as the first query.
            string spare = @"SELECT isnull(SUM( valid_price*(CASE m.trans_no WHEN 'PI' THEN d.real_qty ELSE -d.real_qty END ) ),0) FROM  dbo.t_pm_sheet_master m  INNER JOIN dbo.t_pm_sheet_detail d ON m.sheet_no=d.sheet_no  INNER JOIN dbo.t_bd_item_info bd ON d.item_no=bd.item_no INNER JOIN dbo.t_im_branch_stock stock ON stock.branch_no = m.branch_no AND stock.item_no = bd.item_no left JOIN t_fm_recpay_flow pay ON pay.voucher_no=m.sheet_no WHERE  m.trans_no IN ('RO','PI') AND (ISNULL(pay.check_flag,'0') ='0')  AND ( ISNULL(pay.paid_sheetno,'')='' ) {0} ";
            StringBuilder outSqlWhere = new StringBuilder();
            List<SqlParameter> outParams = new List<SqlParameter>();

            // Each optional filter is appended to both WHERE strings with the same parameter name,
            // so both queries always filter alike.
            if (!string.IsNullOrEmpty(supcust_no))
            {
                inSqlWhere.Append(" and bd.main_supcust = @supcust_no  ");
                outSqlWhere.Append(" and bd.main_supcust = @supcust_no  ");
                inParams.Add(new SqlParameter("@supcust_no", supcust_no));
                outParams.Add(new SqlParameter("@supcust_no", supcust_no));
            }
            if (beginDate != null)
            {
                inSqlWhere.Append("AND m.oper_date>= @begin_date  ");
                outSqlWhere.Append("AND m.oper_date>= @begin_date  ");
                inParams.Add(new SqlParameter("@begin_date", beginDate.Value));
                outParams.Add(new SqlParameter("@begin_date", beginDate.Value));
            }
            if (endDate != null)
            {
                inSqlWhere.Append(" and m.oper_date<= @end_date  ");
                outSqlWhere.Append(" and m.oper_date<= @end_date  ");
                inParams.Add(new SqlParameter("@end_date", endDate.Value));
                outParams.Add(new SqlParameter("@end_date", endDate.Value));
            }
            
            StringBuilder stbBranch = new StringBuilder();
            // A comma-separated branch list becomes numbered parameters. Example: "0001,0002" adds
            // @branch0 and @branch1 and the clause " and left(m.branch_no,4) in ( @branch0 ,
            // @branch1  )" once the trailing comma is removed; empty entries are skipped.
            if (!string.IsNullOrEmpty(branch_no))
            {
                // "ALL" adds no branch filter, so every branch is included.
                if (branch_no.Trim() != "ALL")
                {
                    string[] inBranchNo = branch_no.Trim().Split(',');
                    int branchIndex = 0;
                    foreach (string b in inBranchNo)
                    {
                        if (!string.IsNullOrEmpty(b))
                        {
                            string paramName = "@branch" + branchIndex++;
                            stbBranch.AppendFormat(" {0} , ", paramName);
                            inParams.Add(new SqlParameter(paramName, b));
                            outParams.Add(new SqlParameter(paramName, b));
                        }
                    }
                    // Removes only the last comma, the one left after the final parameter.
                    stbBranch = stbBranch.Remove(stbBranch.ToString().LastIndexOf(','), 1);
                    inSqlWhere.AppendFormat(" and left(m.branch_no,4) in ({0})  ", stbBranch);
                    outSqlWhere.AppendFormat(" and left(m.branch_no,4) in ({0})  ", stbBranch);
                }
                else//当为ALL时查所有分店的供应商
                {

                }
            }

            // Only the filter text goes into the SQL string; all values are bound as parameters.
            pch = string.Format(pch, inSqlWhere);
            DbRawSqlQuery<decimal> sqlpch = Repository.Database.SqlQuery<decimal>(pch.ToString(), inParams.ToArray());
            if (sqlpch != null)
            {
                List<decimal> listpch = sqlpch.ToList();
                // The scalar SUM result goes into stock_amt; an empty result list sets it to 0.
                stock_amt = listpch != null && listpch.Count > 0 ? listpch[0].TryDec() : 0;
            }
            spare = string.Format(spare, outSqlWhere);
            DbRawSqlQuery<decimal> sqlspare = Repository.Database.SqlQuery<decimal>(spare.ToString(), outParams.ToArray());
            if (sqlspare != null)
            {
                List<decimal> listspare = sqlspare.ToList();
                // The second query's sum goes into in_amt, and an empty result list sets it to 0.
                in_amt = listspare != null && listspare.Count > 0 ? listspare[0].TryDec() : 0;
            }
        }

        public decimal SeachStockAmt(string branch_no,string main_supcust)
        {
            decimal amt = 0;
            List<SqlParameter> parameters = new List<SqlParameter>();
            StringBuilder sb = new StringBuilder();
            // Sums cost price times stock quantity for items whose main supplier is main_supcust,
            // over branches with trade_type '5' that are not closed; prices are matched to stock
            // by the first four characters of the stock branch number.
            sb.Append("SELECT SUM(pc.cost_price* st.stock_qty)as spare_amt  ");
            sb.Append("FROM t_pc_branch_price pc inner join t_im_branch_stock st ");
            sb.Append("on pc.branch_no=LEFT(st.branch_no,4) and st.item_no=pc.item_no ");
            sb.Append(" inner join t_bd_branch_info br on  br.branch_no=st.branch_no ");
            sb.Append(" inner join t_bd_item_info item on st.item_no=item.item_no ");
            sb.Append(" where br.trade_type ='5' and br.IsClose<>'1' ");
            // Passing "ALL" as branch_no makes this condition true for every price branch, so no
            // branch filter applies.
            sb.Append(" and (pc.branch_no=@branch_no or @branch_no='ALL')");
            sb.Append(" and item.main_supcust=@main_supcust ");
            parameters.Add(new SqlParameter("@branch_no", branch_no));
            parameters.Add(new SqlParameter("@main_supcust", main_supcust));
            // The column alias spare_amt lets the single result row map onto
            // CPMasterDTO.spare_amt.
            var result = Repository.Database.SqlQuery<CPMasterDTO>(sb.ToString(), parameters.ToArray());
            if(result!=null)
            {
                amt = Convert.ToDecimal(result.First().spare_amt);
            }
            return amt;
        }

        /// <summary>
        /// 获取报表查询名称
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <returns></returns>
        public string GetQueryGridName(string gridFlag)
        {
            // Returns the same report name for every gridFlag.
            return "供应商结算单";
        }

        /// <summary>
        /// 根据DataTable生成Excel文件并返回Excel下载路径
        /// </summary>
        /// <param name="dt"></param>
        /// <returns>返回Excel下载路径</returns>
        public virtual string CreateExcel(DataTable dt, Dictionary<string, JToken> conditions)
        {
            //判断是否生成2007版
            var is2007 = dt.Rows.Count >= 65535;

            // Uses the queryGridName condition as the report name when present, otherwise "单据列表".
            string reportName = conditions.ContainsKey("queryGridName") ? conditions["queryGridName"].ToObject<string>() : "单据列表";

            string fileName = this.CreateFileName(reportName, is2007);

            string path = this.GetServerExportPath();

            string file = Path.Combine(path, fileName);

            //是否为2007版
            if (is2007)
                ExcelHelper.GenerateExcelXLSX(dt, file);
            else
                ExcelHelper.GenerateExcel(dt, file);

            // Returns the path relative to the site root, "ExportFiles/" plus the file name, for
            // the client to download; it must point to the same folder GetServerExportPath writes
            // to.
            string downFilePath = this.GetClientExportFilePath(fileName);

            return downFilePath;
        }

        /// <summary>
        /// 获取Excel导出服务器路径
        /// </summary>
        private string GetServerExportPath()
        {
            // Uses the literal folder "ExportFiles", the same folder that _exportDirName names and
            // that GetClientExportFilePath builds its download path with.
            string exportDir = HttpContext.Current.Server.MapPath(@"~/ExportFiles");
            if (!Directory.Exists(exportDir))
            {
                DirectoryInfo di = Directory.CreateDirectory(exportDir);
                DirectorySecurity dc = new DirectorySecurity();
                // Same rule as in GenerateExportDir; it is set only when this call creates the
                // folder.
                dc.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));

                di.SetAccessControl(dc);
            }

            return exportDir;
        }

        /// <summary>
        /// 获取Excel导出客户端路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetClientExportFilePath(string fileName)
        {
            // Uses forward slashes because the result is a relative URL for the browser, not a
            // server file path.
            return @"ExportFiles/" + fileName;
        }

        private static string ToFileNamePart(string name)
        {
            // A null name is returned unchanged as null.
            if (name == null)
                return name;
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                // Each character that Path.GetInvalidFileNameChars reports is replaced by an
                // underscore. Example: "CP/01" becomes "CP_01".
                sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            }
            return sb.ToString();
        }

        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            // Example: report name 供应商结算单 gives "供应商结算单_" followed by the current time in
            // yyyy-MM-dd_HHmmss format and a dot, with the extension appended below.
            fileName += string.Format("{0}_{1}.", ToFileNamePart(reportName), DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            if (is2007)
            {
                fileName += "xlsx";
            }
            else
            {
                fileName += "xls";
            }
            return fileName;
        }

        public List<CPOrderDTO> GetOrderFooterDTO(List<CPOrderDTO> orders)
        {
            // Always returns exactly one footer row labelled 合计 in sheet_no.
            var dtos = new List<CPOrderDTO>();
            if (orders != null && orders.Count > 0)
            {
                decimal sheet_amt = 0;
                foreach (var v in orders)
                {
                    // A null sheet_amt on an order counts as zero. Example: orders of 30, null and
                    // 12 give a footer sheet_amt of 42.
                    sheet_amt = sheet_amt + v.sheet_amt.GetValueOrDefault();
                }

                var tt = new CPOrderDTO();
                tt.sheet_no = "合计";
                tt.sheet_amt = sheet_amt;
                dtos.Add(tt);
            }

            // 如果sheets没有值, 创建一个空DTO用作后边put row id flow id到表尾
            if (dtos.Count == 0)
            {
                // With a null or empty list the footer row has only the label, and sheet_amt keeps
                // its default.
                var tt = new CPOrderDTO();
                tt.sheet_no = "合计";
                dtos.Add(tt);
            }

            return dtos;
        }
        /// <summary>
        /// 导出文件目录
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";
    }
}
