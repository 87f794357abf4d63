/*
 * Stores and edits sheets whose master record carries a supplier, a pay way and a total, and whose
 * detail lines hold gift-certificate and flow numbers with preferential and share amounts. The
 * base sheet service runs new, update and approve and calls the overrides here. The Create methods
 * build entities from DTOs, the Before*Save hooks set the master total to the sum of the detail
 * share amounts, and the Deal*Return methods copy saved values back into the DTO. Other public
 * methods return supplier defaults, a totals row and a delete, plus helpers that prepare a detail
 * export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.IO;
using System.Web;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Binds the generic sheet workflow to the FS master and detail tables and their DTOs; the
    /// FSValidator passed in the constructor is handed to the base class.
    /// </summary>
    public class FSAppService : BaseSheetAppService<FSMasterDTO, FSDetailDTO, FSOrderDTO, t_fm_recpay_ft_master, t_fm_recpay_ft_detail>//单据使用
    {
        /// <summary>
        /// Issues new sheet numbers in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;

        public FSAppService()
            : base(new FSValidator())
        {
            // Both services are created here rather than passed in, so every instance gets its
            // own.
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// 返回供应方信息
        /// </summary>
        /// <param name="sup_no">供应方编号</param>
        /// <returns></returns>
        public FSMasterDTO GetSupInfo(string sup_no)
        {
            // An unknown sup_no leaves sup null, and the caller gets an empty DTO with pay_way
            // unset.
            var sup = Repository.t_bd_supcust_info.FirstOrDefault(x => x.supcust_no == sup_no);
            FSMasterDTO dto = new FSMasterDTO();
            if (sup != null)
            {
                // A supplier with no value in other2 gets the default pay way "PTB".
                dto.pay_way = String.IsNullOrEmpty(sup.other2) ? "PTB" : sup.other2;
                dto.sup_acct_back = sup.sup_acct_back;
                dto.sup_acct_no = sup.sup_acct_no;
                dto.sup_addr = sup.sup_addr;
                dto.sup_tax_no = sup.sup_tax_no;
                dto.sup_fax = sup.sup_fax;
                dto.sup_tel = sup.sup_tel;
            }
            return dto;
        }

        protected override bool SaveUpdate(t_fm_recpay_ft_master master, List<t_fm_recpay_ft_detail> details,
            List<t_fm_recpay_ft_detail> addedDetails, List<t_fm_recpay_ft_detail> deletedDetails, List<t_fm_recpay_ft_detail> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            //添加前处理
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            
            #region 明细操作
            string sheetNo = master.sheet_no;
            // Every stored line of the sheet is removed, and then every line in details is inserted,
            // so the stored lines match details; deletedDetails and
            // updatedDetails are not applied separately here. Stored sheet_no is trimmed so padded values
            // still match.
            var oldList = this.Repository.t_fm_recpay_ft_detail.Where(x => x.sheet_no.Trim() == sheetNo).ToList();
            // The delete is saved on its own before the insert, so re-adding lines with the same
            // keys does not clash with the rows being removed.
            if (oldList != null && oldList.Count > 0)
            {
                //删除单据原先的明细
                this.Repository.Remove(oldList);
                this.Repository.Save();
            }

            if (details != null && details.Count > 0)
            {
                //添加明细
                this.Repository.Add(details);
                this.Repository.Save();
            }
            #endregion

            #region 主表操作
            // Only the seven properties listed in GetMasterUpdateProperties are passed, so
            // approval fields and time_stamp on the master built by CreateUpdateMaster are left
            // out of this write.
            var propActionList = GetMasterUpdateProperties();
            this.Repository.UpdateProperties(master, propActionList);
            this.Repository.Save();
            #endregion

            return true;
        }

        protected override FSMasterDTO GetMasterDTO(t_fm_recpay_ft_master master)
        {
            var dto = new FSMasterDTO();
            return dto;
        }

        /// <summary>
        /// These three fields are the ones CreateApproveMaster fills for approval: flag, approver
        /// and work date.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_ft_master, object>>> GetMasterApproveProperties()
        {
            var result = new List<Expression<Func<t_fm_recpay_ft_master, object>>>();
            result.Add(e => e.approve_flag);
            result.Add(e => e.confirm_man);
            result.Add(e => e.work_date);
            return result;
        }

        /// <summary>
        /// 获得明细合计行
        /// </summary>
        /// <returns></returns>
        public override List<FSDetailDTO> GetFooterDTO(List<FSDetailDTO> details)
        {
            // The result always holds exactly one row: the totals when there are details,
            // otherwise a blank totals row.
            List<FSDetailDTO> result = new List<FSDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal preferential_amt = 0;
                decimal share_amt = 0;

                // Example: two lines with preferential 10 and 5 and share 4 and 2 give a footer of
                // preferential 15 and share 6.
                foreach (var item in details)                   //根据明细表中的计算把相关的值统计出来
                {
                    preferential_amt += item.preferential_amt;
                    share_amt += item.share_amt;
                }
                FSDetailDTO detailFooter = new FSDetailDTO();

                // The label goes in flow_no, so the totals row shows it in the first column.
                detailFooter.flow_no = "合计";
                detailFooter.preferential_amt = preferential_amt;
                detailFooter.share_amt = share_amt;
                
                result.Add(detailFooter);
            }
            if (result.Count == 0)
            {
                FSDetailDTO detailFooter = new FSDetailDTO();
                detailFooter.flow_no = "合计";
                result.Add(detailFooter);
            }
            return result;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // A null sheetNo throws here, and the trimmed value is used for both lookups below.
            sheetNo = sheetNo.Trim();
            var master = this.Repository.t_fm_recpay_ft_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            if (master == null)
            {
                err = "单据【" + sheetNo + "】不存在！";
                return false;
            }
            Repository.t_fm_recpay_ft_master.Remove(master);
            // The whole detail table is loaded before filtering, so the Trim comparison runs in
            // memory and padded stored numbers still match.
            var detailList = this.Repository.t_fm_recpay_ft_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_recpay_ft_detail.RemoveRange(detailList);
            // Master and details are removed in one SaveChanges, and the result is true only when
            // at least one row was affected.
            return this.Repository.SaveChanges() > 0;
        }

        protected override void BeforeNewSave(t_fm_recpay_ft_master master, List<t_fm_recpay_ft_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal sheet_amt = 0;
            // details is enumerated directly, so it must not be null; example: share amounts 4 and
            // 2 make sheet_amt 6.
            foreach (var item in details)
            {
                sheet_amt += item.share_amt;
            }
            master.sheet_amt = sheet_amt;
        }

        /// <summary>
        /// Builds a new unapproved master; a null DTO yields null.
        /// </summary>
        protected override t_fm_recpay_ft_master CreateNewMaster(FSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_fm_recpay_ft_master master = new t_fm_recpay_ft_master();

            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            // The sheet number comes from the sheet number service using the "FS" prefix and the
            // current branch, which is also stored in branch_flag while branch_no stays empty.
            master.sheet_no = _sheetNoSrv.GetSheetNo("FS", branchNo);
            master.trans_no = "FS";
            master.branch_flag = branchNo;
            master.pay_way = dto.pay_way;
            // Starts at zero; BeforeNewSave sets it to the sum of the detail share amounts.
            master.sheet_amt = 0;
            master.create_date = DateTime.Now;
            master.create_operid = dto.oper_id;
            master.branch_no = "";
            master.audit_status = "0";
            master.work_date = DateTime.Now;
            return master;
        }

        protected override void DealNewReturnMasterDTO(FSMasterDTO mstDTO, t_fm_recpay_ft_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            // Unlike the update variant, this also returns pay_way and the supplier number.
            mstDTO.sup_no = master.supcust_no;//供应商
        }

        protected override void DealUpdateReturnMasterDTO(FSMasterDTO mstDTO, t_fm_recpay_ft_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Builds a detached master holding the sheet key and editable fields for SaveUpdate to
        /// write property by property; dto is not null-checked here.
        /// </summary>
        protected override t_fm_recpay_ft_master CreateUpdateMaster(FSMasterDTO dto, string operId, string branchNo)
        {
            t_fm_recpay_ft_master master = new t_fm_recpay_ft_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_way = dto.pay_way;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            return master;
        }

        protected override t_fm_recpay_ft_detail CreateDetail(string sheetNo, FSDetailDTO dto)
        {

            // Finds the flow id of the preferential flow record matching both the flow number and
            // the gift-certificate number.
            var result = from s in Repository.t_rm_giftcert_preferentialflow where (s.flow_no == dto.flow_no) && (s.giftcert_no == dto.giftcert_no) select s.flow_id;
            // When no record matches, FirstOrDefault on the int sequence gives 0, so p_flowid is
            // stored as 0.
            int p_flowid = result.FirstOrDefault();
            t_fm_recpay_ft_detail detail = new t_fm_recpay_ft_detail()
            {
                sheet_no = sheetNo,//单据编号
                voucher_no = dto.flow_no,//优惠码
                p_flowid = Convert.ToDecimal(p_flowid),
                giftcert_no = dto.giftcert_no,//礼券编号
                card_id = dto.card_id,//卡号
                chr_selected = dto.chr_selected,
                share_type = dto.share_type == "按固定金额" ? "1" : "2",//分摊方式
                preferential_amt = dto.preferential_amt,//优惠金额
                share_amt = dto.share_amt,//分摊金额
                share_rate = dto.share_rate,//分摊比例
            };
            return detail;
        }

        /// <summary>
        /// Limits detail updates to the share type, rate and the two amounts, so keys such as
        /// voucher_no and giftcert_no are not changed this way.
        /// </summary>
        protected override List<Expression<Func<t_fm_recpay_ft_detail, object>>> GetDetailUpdateProperties()
        {
            var result = new List<Expression<Func<t_fm_recpay_ft_detail, object>>>();
            result.Add(e => e.share_type);
            result.Add(e => e.share_rate);
            result.Add(e => e.preferential_amt);
            result.Add(e => e.share_amt);
            return result;
        }

        protected override List<Expression<Func<t_fm_recpay_ft_master, object>>> GetMasterUpdateProperties()
        {
            var result = new List<Expression<Func<t_fm_recpay_ft_master, object>>>();
            result.Add(e => e.branch_flag);
            result.Add(e => e.memo);
            result.Add(e => e.supcust_no);
            result.Add(e => e.sheet_amt);
            result.Add(e => e.pay_way);
            result.Add(e => e.oper_id);
            result.Add(e => e.oper_date);
            return result;
        }

        protected override void BeforeUpdateSave(t_fm_recpay_ft_master master, List<t_fm_recpay_ft_detail> details, List<t_fm_recpay_ft_detail> addedDetails, List<t_fm_recpay_ft_detail> deletedDetails, List<t_fm_recpay_ft_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal sheet_amt = 0;
            // Same total as BeforeNewSave; the full details list is summed, not the added or
            // updated subsets.
            foreach (var item in details)
            {
                sheet_amt += item.share_amt;
            }
            master.sheet_amt = sheet_amt;
        }

        /// <summary>
        /// Builds the approval master with the current operator as approver, the current time as
        /// work date and the flag set to Approved; a null DTO yields null.
        /// </summary>
        protected override t_fm_recpay_ft_master CreateApproveMaster(FSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            var master = new t_fm_recpay_ft_master();
            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.pay_way = dto.pay_way;
            master.supcust_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;//当前操作员
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        protected override void DealApproveReturnMasterDTO(FSMasterDTO mstDTO, t_fm_recpay_ft_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Only approval fields are copied back, and isApproved is set regardless of the
            // master's stored flag.
            mstDTO.work_date = master.work_date;//登帐日期
            mstDTO.confirm_man = operId;//登帐人
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Fails with a message when sheetNo is blank, when no stored detail exists for it, or when
        /// lst converts to no rows; the rows merged into dt come from lst, not from the stored
        /// entities.
        /// </summary>
        public virtual bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, List<FSDetailDTO> lst, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            
            // A null sheetNo throws at the Trim above before this lookup.
            var dtData = GetDetailBySheetNo(sheetNo.Trim());
            if (dtData.Count == 0)//明细个数
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // Merge appends to dt's existing rows, so a dt that already has rows keeps them.
            dt.Merge(EnumerableExtension.ToDataTable<FSDetailDTO>(lst));
            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }

        public List<t_fm_recpay_ft_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Compares stored sheet_no exactly, without the Trim used in SaveUpdate and
            // DeleteSheet.
            return this.Repository.t_fm_recpay_ft_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        public virtual string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string result = string.Empty;
            // For sheet "FS0001" the name has the form FS0001_ItemDetails_yyyy-MM-dd_HHmmss.xls; a
            // blank number drops the prefix and underscore.
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                result += sheetNo.Trim() + "_";
            }
            //Append Current DateTime
            result += "ItemDetails_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";

            return result;
        }

        /// <summary>
        /// Folder name under the web application root where export files are placed.
        /// </summary>
        protected static readonly string _exportDirName = "ExportFiles";
        public virtual string GenerateExportDir()
        {
            // Relies on HttpContext.Current, so it can only run while handling a web request.
            string exportDir = HttpContext.Current.Server.MapPath("~/" + _exportDirName);
            
            // Access rights are set only when the folder is first created; an existing folder's
            // permissions are left as they are.
            if (!Directory.Exists(exportDir))
            {
                var dir = Directory.CreateDirectory(exportDir);
                var dset = new System.Security.AccessControl.DirectorySecurity();

                // Grants the IIS_IUSRS group Modify with ContainerInherit and InheritOnly flags,
                // and this rule is the only entry in a new DirectorySecurity object.
                dset.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, 
                    System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly,
                    System.Security.AccessControl.AccessControlType.Allow));
                dir.SetAccessControl(dset);
            }
            return exportDir;
        }
    }
}
