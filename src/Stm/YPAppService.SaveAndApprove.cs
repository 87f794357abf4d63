/*
 * Supplies the YP check-record sheet's overrides of base-class hooks for saving and approving.
 * DTOs become t_im_checkrecord_master and t_im_checkrecord_detail entities for the new, update and
 * approve paths, and fixed expression lists name the columns an update may write. After a new or
 * updated sheet is saved, a stored procedure converts detail items whose combine_sta is "1" into
 * their components. When the system setting Open_Auto_Process is "1", a second procedure handles
 * items whose combine_sta is "P". IsOpenPalceChoose governs shelf_no both when entities are built
 * and in the update column list, so both places must keep the same rule.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService
    {
        EvmetorRepository _rep = new EvmetorRepository();
        IYPSetting _ypSetSrv = new YPSetting();
        /// <summary>
        /// Produces the new sheet number in CreateNewMaster.
        /// </summary>
        ISheetNoService _sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();
        IOperGrantService _grantSrv = new OperGrantService();
        /// <summary>
        /// Read in both after-save hooks to decide whether auto-processing runs.
        /// </summary>
        ISysSettingService _sysSetSrv = new SysSettingService();
        ISupplyService _supSrv = new SupplyService();
        IBranchService _branchSrv = new EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService();

        /// <summary>
        /// Uses an "as" cast, so this is null when SheetValidator does not implement IYPValidator.
        /// </summary>
        protected virtual IYPValidator Validator
        {
            get
            {
                return this.SheetValidator as IYPValidator;
            }
        }

        #region 新增相关方法

        /// <summary>
        /// Returns null for a null DTO. The sheet number is always generated from the "YP" prefix
        /// and the caller's branch, never taken from the DTO. branch_flag holds the caller's branch
        /// while branch_no comes from the DTO. shelf_no is copied only when place choosing is on;
        /// otherwise it keeps the entity default.
        /// </summary>
        protected override t_im_checkrecord_master CreateNewMaster(YPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_im_checkrecord_master ret = new t_im_checkrecord_master();
            ret.branch_no = dto.branch_no;
            ret.check_id = dto.check_id;
            ret.memo = dto.memo;
            if (IsOpenPalceChoose())
            {
                ret.shelf_no = dto.shelf_no;
            }
            ret.oper_date = dto.oper_date;
            ret.oper_id = operId;
            ret.time_stamp = dto.time_stamp;
            
            ret.sheet_no = _sheetNoSrv.GetSheetNo("YP", branchNo);
            ret.branch_flag = branchNo;
            ret.approve_flag = ApproveFlag.NotApproved;
            ret.trans_no = "YP";
            ret.order_status = dto.order_status;
            ret.num2 = decimal.Zero;
            return ret;
        }

        /// <summary>
        /// Unlike CreateNewMaster, this has no null check, so a null DTO throws here. It keeps the
        /// DTO's sheet_no and sets no operator or date, so those stored values are left as they
        /// are.
        /// </summary>
        protected override t_im_checkrecord_master CreateUpdateMaster(YPMasterDTO dto, string operId, string branchNo)
        {
            t_im_checkrecord_master ret = new t_im_checkrecord_master();
            ret.sheet_no = dto.sheet_no;
            ret.branch_no = dto.branch_no;
            ret.memo = dto.memo;
            ret.check_id = dto.check_id;
            ret.time_stamp = dto.time_stamp;
            ret.approve_flag = ApproveFlag.NotApproved;
            ret.order_status = dto.order_status;
            if (IsOpenPalceChoose())
            {
                ret.shelf_no = dto.shelf_no;
            }
            return ret;
        }

        /// <summary>
        /// Copies the generated sheet number and stamp back, so the caller learns the number
        /// assigned in CreateNewMaster.
        /// </summary>
        protected override void DealNewReturnMasterDTO(YPMasterDTO mstDTO, t_im_checkrecord_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;

            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.print_num = master.print_num;
        }



        /// <summary>
        /// Takes the sheet number as a parameter rather than from the DTO, so every detail row
        /// carries the master's number.
        /// </summary>
        protected override t_im_checkrecord_detail CreateDetail(string sheetNo, YPDetailDTO dto)
        {
            t_im_checkrecord_detail ret = new t_im_checkrecord_detail();
            ret.row_id = dto.row_id;
            ret.flow_id = dto.flow_id;
            ret.sheet_no = sheetNo;

            ret.item_no = dto.item_no;
            ret.c_qty = dto.c_qty;
            ret.f_qty = dto.f_qty;
            ret.m_qty = dto.m_qty;
            ret.item_barcode = dto.item_barcode;
            return ret;
        }

        /// <summary>
        /// Lists the master columns an update writes. shelf_no is added only under the same
        /// IsOpenPalceChoose test used in CreateUpdateMaster, so the column is not written when the
        /// entity never received a value for it.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_checkrecord_master, object>>> GetMasterUpdateProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_im_checkrecord_master, object>>> ret = new List<System.Linq.Expressions.Expression<Func<t_im_checkrecord_master, object>>>();
            ret.Add(e => e.branch_no);
            ret.Add(e => e.memo);
            if (IsOpenPalceChoose())
            {
                ret.Add(e => e.shelf_no);
            }
            ret.Add(e => e.check_id);
            ret.Add(e => e.sheet_no);
            ret.Add(e => e.order_status);
            return ret;
        }

        /// <summary>
        /// Lists the detail columns an update writes. row_id and flow_id are not listed.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_checkrecord_detail, object>>> GetDetailUpdateProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_im_checkrecord_detail, object>>> ret = new List<System.Linq.Expressions.Expression<Func<t_im_checkrecord_detail, object>>>();
            ret.Add(e => e.item_no);
            ret.Add(e => e.c_qty);
            ret.Add(e => e.f_qty);
            ret.Add(e => e.m_qty);
            ret.Add(e => e.item_barcode);
            ret.Add(e => e.sheet_no);
            return ret;
        }

        /// <summary>
        /// Bundle conversion runs first, then optional auto-processing, then the base hook. A false
        /// from any step stops the chain. Both helpers shown return true and may set err as a
        /// notice even on success.
        /// </summary>
        protected override bool AfterNewSave(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            // Defaults to "0", so only a stored value of exactly "1" enables auto-processing.
            if (_sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }
             
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Runs the same steps as AfterNewSave, in the same order, before the base update hook.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, List<t_im_checkrecord_detail> addedDetails, List<t_im_checkrecord_detail> deletedDetails, List<t_im_checkrecord_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            if (_sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 捆绑商品转成成分存储过程
        /// </summary>
        private bool CombineStaToComponent(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, ref string err)
        {
            // Collects the sheet's item numbers; Contains inside the query limits the lookup to
            // those items flagged combine_sta "1".
            List<string> itemNos = details.Select(e => e.item_no).ToList<string>();
            var q = from i in Repository.t_bd_item_info
                    where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                    select i.item_no;
            var lst = q.ToList();
            if (lst != null && lst.Count > 0)
            {
                string strWarnMessage = "";
                foreach (string i in lst)
                {
                    strWarnMessage += i + ",";
                }
                // The trailing comma is trimmed, so items A and B give "商品[A,B]…".
                if (!string.IsNullOrEmpty(strWarnMessage)) err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品!", strWarnMessage.Trim(new char[] { ',' }));
                SqlParameter[] parms = new SqlParameter[]{
					new SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20),
                    new SqlParameter("@tempsheet_no",System.Data.SqlDbType.VarChar,20),
                    new SqlParameter("@trans_no",System.Data.SqlDbType.VarChar,2),
                    new SqlParameter("@addsql",System.Data.SqlDbType.VarChar)
				};
                // The sheet number is trimmed to fit the 20-character parameter. The temp sheet
                // number and extra SQL are blank, and trans_no "YP" fits the 2-character size.
                parms[0].Value = master.sheet_no.Trim();
                parms[1].Value = string.Empty;
                parms[2].Value = "YP";
                parms[3].Value = "";
                // The procedure works on the sheet by its number, against the rows the save has
                // already written.
                int ret = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", parms);
                return true;
            }
            return true;
        }

        /// <summary>
        /// 自动加工
        /// </summary>
        private bool AutoProcessToComponent(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, ref string err)
        {
            // Follows the same pattern as CreateNewMaster's bundle check, but selects items whose
            // combine_sta is "P". If both helpers find items, this message replaces the one
            // CombineStaToComponent put in err.
            List<string> itemNos = details.Select(e => e.item_no).ToList<string>();
            var q = from i in Repository.t_bd_item_info
                    where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                    select i.item_no;
            var lst = q.ToList();
            if (lst != null && lst.Count > 0)
            {
                string strWarnMessage = "";
                foreach (string i in lst)
                {
                    strWarnMessage += i + ",";
                }
                // Built in the same way as the bundle notice, for example "商品[C]是自动加工商品…" for a
                // single item C.
                if (!string.IsNullOrEmpty(strWarnMessage)) err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品!", strWarnMessage.Trim(new char[] { ',' }));
                SqlParameter[] parms = new SqlParameter[]{
					new SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20),
                    new SqlParameter("@tempsheet_no",System.Data.SqlDbType.VarChar,20),
                    new SqlParameter("@trans_no",System.Data.SqlDbType.VarChar,2),
                    new SqlParameter("@addsql",System.Data.SqlDbType.VarChar)
				};
                parms[0].Value = master.sheet_no.Trim();
                parms[1].Value = string.Empty;
                parms[2].Value = "YP";
                parms[3].Value = "";
                // Calls the auto-process procedure with the same parameter set as the bundle
                // conversion.
                int ret = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_autoprocess_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", parms);
                return true;
            }
            return true;
        }
        #endregion

        #region 审核相关方法 - abstract override methods

        /// <summary>
        /// Returns null for a null DTO. Otherwise it carries only the key fields (sheet_no,
        /// branch_no) and time_stamp.
        /// </summary>
        protected override t_im_checkrecord_master CreateApproveMaster(YPMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            t_im_checkrecord_master ret = new t_im_checkrecord_master();
            ret.sheet_no = dto.sheet_no;
            ret.branch_no = dto.branch_no;
            ret.time_stamp = dto.time_stamp;
            return ret;

        }

        /// <summary>
        /// Does nothing, so the DTO is returned to the caller unchanged after approval.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(YPMasterDTO mstDTO, t_im_checkrecord_master master, string operId, string operName, string branchNo, string branchName)
        {

        }

        /// <summary>
        /// Returns an empty list, so this hook names no master columns for approval to write.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_checkrecord_master, object>>> GetMasterApproveProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_im_checkrecord_master, object>>> ret = new List<System.Linq.Expressions.Expression<Func<t_im_checkrecord_master, object>>>();

            return ret;
        }

        /// <summary>
        /// Adds no YP-specific work and passes the result of the base hook straight through.
        /// </summary>
        protected override bool AfterApprove(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);

        }


        #endregion

        #region override methods


        #endregion
    }
}
