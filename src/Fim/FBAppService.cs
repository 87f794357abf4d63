/*
 * Builds, saves, approves, deletes and exports one kind of two-level sheet: a master row in
 * t_fm_recpay_ft_master with detail rows in t_fm_recpay_ft_detail. The base sheet service calls
 * the overrides below to turn DTOs into entities, to adjust them before saving, and to copy saved
 * values back into the returned DTO. Before a new or updated sheet is saved, the master's
 * sheet_amt is set to the sum of the detail share_amt values. An update deletes the sheet's stored
 * detail rows and inserts the submitted set. The export helpers fill a DataTable from the detail
 * DTOs, build a timestamped .xls file name and make sure the export folder exists.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Web;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class FBAppService : BaseSheetAppService<FBMasterDTO, FBDetailDTO, FBOrderDTO, t_fm_recpay_ft_master, t_fm_recpay_ft_detail>
    {
        /// <summary>
        /// Issues the sheet number for new masters in CreateNewMaster, using the "FB" prefix and
        /// the branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;

        /// <summary>
        /// Folder name under the web application root; GenerateExportDir maps it to a physical
        /// path.
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";
        //得到供应商账期信息
        public FBMasterDTO GetSupInfo(string sup_no)
        {
            // Matches the supplier by exact supcust_no. The returned DTO only ever has pay_way
            // set; if no supplier matches, every field keeps its default.
            t_bd_supcust_info sups = Repository.t_bd_supcust_info.FirstOrDefault(x => x.supcust_no == sup_no);
            FBMasterDTO dto = new FBMasterDTO();
            if (sups != null)
            {
                // A null or empty other2 falls back to "PTB"; for example, other2 "X" gives
                // pay_way "X".
                dto.pay_way = string.IsNullOrEmpty(sups.other2) ? "PTB" : sups.other2;
            }
            return dto;
        }

        public FBAppService()
            : base(new FBValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
        }
        /// <summary>
        /// Always returns true and never sets err. The added, deleted and updated lists reach only
        /// BeforeUpdateSave, because the whole detail set is replaced from details.
        /// </summary>
        protected override bool SaveUpdate(t_fm_recpay_ft_master master, List<t_fm_recpay_ft_detail> details, List<t_fm_recpay_ft_detail> addedDetails, List<t_fm_recpay_ft_detail> deletedDetails, List<t_fm_recpay_ft_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Must run before UpdateProperties, since it sets master.sheet_amt, which is one of
            // the master update columns.
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            string sheetNo = master.sheet_no;
            // Detail rows are matched on trimmed sheet_no, so padded keys still match. All of the
            // sheet's stored rows are removed and all of details are inserted, so the new row
            // set is exactly details.
            List<t_fm_recpay_ft_detail> list = Repository.t_fm_recpay_ft_detail.Where(x => x.sheet_no.Trim() == sheetNo).ToList();
            if (list != null && list.Count > 0)
            {
                Repository.Remove(list);
                Repository.Save();
            }

            if (details != null && details.Count > 0)
            {
                Repository.Add(details);
                Repository.Save();
            }
            // Only the listed columns are written, so approve_flag and time_stamp on the built
            // master are not stored by this call.
            var properties = GetMasterUpdateProperties();
            Repository.UpdateProperties(master, properties);

            Repository.Save();
            return true;
        }

        /// <summary>
        /// Returns an empty DTO, so no master field is copied out by this override.
        /// </summary>
        protected override FBMasterDTO GetMasterDTO(t_fm_recpay_ft_master master)
        {
            return new FBMasterDTO();
        }

        protected override List<FBDetailDTO> GetDetailDTO(IQueryable<t_fm_recpay_ft_detail> details)
        {
            // flow_no is read from voucher_no. share_type "1" shows the fixed-amount label, and
            // any other code shows the ratio label. The stored share_amt is not read; it is
            // recomputed. For fixed amounts share_rate is the amount itself. Otherwise it is
            // preferential_amt times share_rate, so 200 at 0.1 gives 20.
            var dtos = details.Select(p => new FBDetailDTO
            {
                sheet_no = p.sheet_no,
                flow_no = p.voucher_no,
                giftcert_no = p.giftcert_no,
                card_id = p.card_id,
                preferential_amt = p.preferential_amt,
                share_type = p.share_type == "1" ? "按固定金额" : "按比率",
                share_rate = p.share_rate,
                share_amt = p.share_type == "1" ? p.share_rate : p.preferential_amt * p.share_rate,
                chr_selected = p.chr_selected
            });
            // The projection runs against the data source only when ToList enumerates it.
            return dtos.ToList();
        }

        /// <summary>
        /// Approval writes only these three columns of the master.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_ft_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_fm_recpay_ft_master, object>>>
            {
                e => e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
            };

        }

        /// <summary>
        /// Produces one totals row labelled "合计" in flow_no. share_rate is summed like the amounts,
        /// so rates 0.1 and 0.2 total 0.3.
        /// </summary>
        public override List<FBDetailDTO> GetFooterDTO(List<FBDetailDTO> details)
        {
            List<FBDetailDTO> list = new List<FBDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal preAmt = 0;
                decimal shareRate = 0;
                decimal shareAmt = 0;
                foreach (FBDetailDTO det in details)
                {
                    preAmt += det.preferential_amt;
                    shareRate += det.share_rate;
                    shareAmt += det.share_amt;
                }
                FBDetailDTO dto = new FBDetailDTO()
                {
                    flow_no = "合计",
                    preferential_amt = preAmt,
                    share_rate = shareRate,
                    share_amt = shareAmt
                };
                list.Add(dto);
            }
            // The list is empty only when details was null or empty; the label row then has zero
            // totals.
            if (list.Count == 0)
            {
                FBDetailDTO dto = new FBDetailDTO()
                {
                    flow_no = "合计"
                };
                list.Add(dto);
            }
            return list;
        }

        /// <summary>
        /// A null sheetNo throws at Trim. The master must match the trimmed number exactly. Master
        /// and details are removed in a single SaveChanges, and the result is true only if at least
        /// one row was affected.
        /// </summary>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            var master = Repository.t_fm_recpay_ft_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            Repository.t_fm_recpay_ft_master.Remove(master);
            // ToList loads every detail row, so the trimmed comparison runs in memory. This
            // matches rows whose stored sheet_no has padding.
            var details = Repository.t_fm_recpay_ft_detail.ToList().Where(bilm => bilm.sheet_no.Trim() == sheetNo);
            Repository.t_fm_recpay_ft_detail.RemoveRange(details);
            return Repository.SaveChanges() > 0;
        }
        /// <summary>
        /// details must not be null, since it is enumerated. For example, share_amt values of 20
        /// and 30 set sheet_amt to 50.
        /// </summary>
        protected override void BeforeNewSave(t_fm_recpay_ft_master master, List<t_fm_recpay_ft_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal sheetAmt = 0;
            foreach (t_fm_recpay_ft_detail det in details)
            {
                sheetAmt += det.share_amt;
            }
            master.sheet_amt = sheetAmt;
        }
        /// <summary>
        /// Returns null for a null DTO. branch_flag takes the operator's branchNo while branch_no
        /// comes from the DTO. create_operid uses dto.oper_id, not the operId argument. sheet_amt
        /// starts at 0 here and is later set by BeforeNewSave.
        /// </summary>
        protected override t_fm_recpay_ft_master CreateNewMaster(FBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_fm_recpay_ft_master master = new t_fm_recpay_ft_master();
            master.memo = dto.memo;
            master.supcust_no = "";
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.sheet_no = _sheetNoSrv.GetSheetNo("FB", branchNo);
            master.trans_no = "FB";
            master.branch_flag = branchNo;
            master.pay_way = dto.pay_way;
            master.sheet_amt = 0;
            master.create_date = DateTime.Now;
            master.create_operid = dto.oper_id;
            master.branch_no = dto.branch_no;
            master.audit_status = "0";
            master.work_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// Copies the values generated on save, such as the issued sheet number, back into the DTO.
        /// The operator id and name come from the arguments.
        /// </summary>
        protected override void DealNewReturnMasterDTO(FBMasterDTO mstDTO, t_fm_recpay_ft_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.branch_no = master.branch_no;
        }

        /// <summary>
        /// Unlike the new-sheet version, pay_way and branch_no are not copied back.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(FBMasterDTO mstDTO, t_fm_recpay_ft_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// There is no null check, so a null DTO throws here. Only sheet_no plus the columns in
        /// GetMasterUpdateProperties reach the database in SaveUpdate.
        /// </summary>
        protected override t_fm_recpay_ft_master CreateUpdateMaster(FBMasterDTO dto, string operId, string branchNo)
        {
            t_fm_recpay_ft_master master = new t_fm_recpay_ft_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.branch_no = dto.branch_no;
            master.pay_way = dto.pay_way;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            return master;
        }

        /// <summary>
        /// Looks up the flow_id of the preferential-flow row with the same flow_no and giftcert_no.
        /// With no match the nullable is null, and Convert.ToDecimal turns it into 0.
        /// </summary>
        protected override t_fm_recpay_ft_detail CreateDetail(string sheetNo, FBDetailDTO dto)
        {
            var intListModel = Repository.t_rm_giftcert_preferentialflow.Where(s => s.flow_no == dto.flow_no && s.giftcert_no == dto.giftcert_no).Select(s => s.flow_id);
            int? p_flowNo = intListModel.FirstOrDefault();
            t_fm_recpay_ft_detail model = new t_fm_recpay_ft_detail()
            {
                sheet_no = sheetNo,
                voucher_no = dto.flow_no,
                p_flowid = Convert.ToDecimal(p_flowNo),
                giftcert_no = dto.giftcert_no,
                card_id = dto.card_id,
                chr_selected = dto.chr_selected,
                share_type = dto.share_type == "按固定金额" ? "1" : "2",
                preferential_amt = dto.preferential_amt,
                share_amt = dto.share_amt,
                share_rate = dto.share_rate
            };
            return model;
        }

        /// <summary>
        /// SaveUpdate in this class replaces detail rows rather than updating these columns.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_ft_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_ft_detail, object>>>
            {
                e => e.share_type,
                e => e.share_rate,
                e => e.preferential_amt,
                e => e.share_amt
            };
        }

        /// <summary>
        /// SaveUpdate passes these columns to UpdateProperties. Approval fields and time_stamp are
        /// left out, so an edit cannot change them.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_ft_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_fm_recpay_ft_master, object>>>
            {
                e => e.branch_flag,
                e => e.memo,
                e => e.branch_no,
                e => e.sheet_amt,
                e => e.pay_way,
                e => e.oper_id,
                e => e.oper_date
            };
        }
        /// <summary>
        /// Gives the same total as BeforeNewSave, taken over the full submitted detail list rather
        /// than only the changed rows.
        /// </summary>
        protected override void BeforeUpdateSave(t_fm_recpay_ft_master master, List<t_fm_recpay_ft_detail> details, List<t_fm_recpay_ft_detail> addedDetails, List<t_fm_recpay_ft_detail> deletedDetails, List<t_fm_recpay_ft_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal sheetAmt = 0;
            foreach (t_fm_recpay_ft_detail det in details)
            {
                sheetAmt += det.share_amt;
            }
            master.sheet_amt = sheetAmt;
        }
        /// <summary>
        /// Marks the sheet approved, records the approver from operId, and stamps work_date with
        /// the current time. Returns null for a null DTO.
        /// </summary>
        protected override t_fm_recpay_ft_master CreateApproveMaster(FBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_fm_recpay_ft_master master = new t_fm_recpay_ft_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.pay_way = dto.pay_way;
            master.branch_no = dto.branch_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }
        /// <summary>
        /// confirm_man and its name come from the arguments, and isApproved is always set to true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(FBMasterDTO mstDTO, t_fm_recpay_ft_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #region 导出明细
        /// <summary>
        /// A null sheetNo throws at Trim. Stored details must exist for the trimmed number, but the
        /// rows merged into dt come from lst. Merge appends to whatever dt already holds, so the
        /// row check also counts earlier rows.
        /// </summary>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, List<FBDetailDTO> lst, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<t_fm_recpay_ft_detail> ldet = GetDetailBySheetNo(sheetNo.Trim());
            if (ldet.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            dt.Merge(lst.ToDataTable());
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            return true;
        }

        public List<t_fm_recpay_ft_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Compares sheet_no exactly without trimming, unlike SaveUpdate and DeleteSheet.
            // Padded stored numbers therefore do not match here.
            return Repository.t_fm_recpay_ft_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// A sheetNo of "A1" gives "A1_ItemDetails_" followed by the current time in
        /// yyyy-MM-dd_HHmmss form and ".xls". A blank sheetNo drops the prefix.
        /// </summary>
        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = string.Empty;
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                fileName += sheetNo.Trim() + "_";
            }
            fileName = fileName + "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
            return fileName;
        }

        public virtual string GenerateExportDir()
        {
            // Needs HttpContext.Current, so it only works while a web request is being handled.
            string dir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            // The access rule is set only when the folder is created; an existing folder is
            // returned unchanged.
            if (!Directory.Exists(dir))
            {
                DirectoryInfo info = Directory.CreateDirectory(dir);
                DirectorySecurity ds = new DirectorySecurity();
                // InheritOnly with ContainerInherit means the Modify right for IIS_IUSRS is
                // inherited by subfolders rather than applying to this folder itself.
                ds.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                info.SetAccessControl(ds);
            }
            return dir;
        }
        #endregion
    }
}
