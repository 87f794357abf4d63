/*
 * Adds sheet-specific checks and side effects around the base service's save and approve lifecycle
 * for a master with detail rows. After a new save, detail items flagged as combined run a stored
 * procedure on the sheet, and the master's time_stamp is reloaded. An optional system setting then
 * runs auto-processing. Before approval, zero-quantity rows are dropped and re-saved, and the
 * stored sheet amount may be required to be non-zero. Branch lookup filters are narrowed either by
 * area or by the login branch's four-character prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MKAppService
    {

        /// <summary>
        /// Both paths return true, so this step never stops a save; msg is set only when at least
        /// one detail item has combine_sta "1", and it lists those item numbers joined by commas.
        /// </summary>
        bool CombineStaToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            // The query is deferred until the ToList below, and the Contains over itemNos becomes
            // a set-membership filter in the database.
            var noList = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            List<string> combList = noList.ToList();
            if (combList != null && combList.Count > 0)
            {
                string itemNoStr = string.Join(",", combList.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", itemNoStr);
                SqlParameter[] parameters = {
						new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
						new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20)
			    };
                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                int ret = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", parameters);
                // The row is re-read without tracking so the values written by the procedure are
                // fetched, not a cached entity; copying its time_stamp keeps the in-memory master
                // in step with the stored row.
                var nMaster = this.Repository.t_ms_sheet_master.AsNoTracking().FirstOrDefault(e => e.sheet_no == master.sheet_no);
                if (nMaster != null)
                {
                    master.time_stamp = nMaster.time_stamp;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// The steps run in order and stop at the first failure. Combined-item conversion runs
        /// first. Auto-processing runs only when Open_Auto_Process is "1" (default "0"), and the
        /// base hook runs last.
        /// </summary>
        protected override bool AfterNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, List<t_ms_sheet_detail> addedDetails, List<t_ms_sheet_detail> deletedDetails, List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }


        /// <summary>
        /// Columns are added by name only, so each one takes the DataTable default type of string.
        /// </summary>
        private DataTable GetNewDetailTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("sheet_no");
            dt.Columns.Add("item_no");
            dt.Columns.Add("order_qty");
            dt.Columns.Add("real_qty");
            dt.Columns.Add("large_qty");
            dt.Columns.Add("orgi_price");
            dt.Columns.Add("valid_price");
            dt.Columns.Add("sub_amt");
            dt.Columns.Add("sale_price");
            dt.Columns.Add("tax");
            dt.Columns.Add("valid_date");
            dt.Columns.Add("other1");
            dt.Columns.Add("other2");
            dt.Columns.Add("other3");
            dt.Columns.Add("num1");
            dt.Columns.Add("num2");
            dt.Columns.Add("num3");
            dt.Columns.Add("memo");
            dt.Columns.Add("produce_date");
            dt.Columns.Add("row_id");
            dt.Columns.Add("item_barcode");
            return dt;
        }

        /// <summary>
        /// A null dto yields null. Otherwise the master is copied from the dto with fixed transfer
        /// fields and trans_no "MK", marked Approved, and stamped with the approving operator and
        /// the current time.
        /// </summary>
        protected override t_ms_sheet_master CreateApproveMaster(MKMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_ms_sheet_master master = new t_ms_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.bom_branch_no = dto.bom_branch_no;
            master.trans_flag = "";
            master.trans_no = "MK";
            master.db_no = "-";
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.branch_flag = "";
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }


        /// <summary>
        /// These are the three fields that CreateApproveMaster sets for approval: approve_flag,
        /// confirm_man and work_date.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, object>>> GetMasterApproveProperties()
        {
            var methods = new List<Expression<Func<t_ms_sheet_master, object>>>();
            methods.Add(e => e.approve_flag);
            methods.Add(e => e.confirm_man);
            methods.Add(e => e.work_date);

            return methods;
        }

        protected override bool BeforeApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //先剔除数量是0的单据
                var needRemDetails = details.Where(x => x.real_qty == 0).ToList();
                // The caller's details list is changed in place. For example, with three rows
                // where one has real_qty 0, two rows remain and the removed row is passed on as
                // the only non-null change list to validation and SaveUpdate. If every row is
                // zero, approval fails; if none is, nothing is re-saved.
                if (needRemDetails != null && needRemDetails.Count > 0)
                {
                    foreach (var remItem in needRemDetails)
                    {
                        details.Remove(remItem);
                    }
                    if (!(details.Count > 0))
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, needRemDetails, ref err, null))
                    {
                        return false;
                    }
                    if (!SaveUpdate(master, details, null, needRemDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                //检查审核金额
                decimal? amt = 0;
                // The amount is read from the stored master, not summed from details, so it
                // reflects the re-save done above.
                string sheet_no = master.sheet_no.Trim();
                string sqlText = @"select sheet_amt from t_ms_sheet_master where sheet_no = @sheet_no";
                var ret = this.Repository.Database.SqlQuery<decimal?>
                (sqlText, new SqlParameter("@sheet_no", sheet_no)).ToList();
                // With no matching row, the amount is taken as 0.
                amt = ret.Count > 0 ? SIConverter.TryDec(ret[0]) : 0;
                // The zero-amount check applies only when oo_orderAmt_notzero is "1"; otherwise
                // approval goes on to the base check whatever the amount.
                bool chkAmt = sysSetSrv.GetSystemValByVarId("oo_orderAmt_notzero", "0") == "1";
                if (chkAmt)
                {
                    if (amt == 0)
                    {
                        err = "单据金额为0，请先保存后再审核!";
                        return false;
                    }
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is reported through err as a failed approval
                // rather than thrown.
                err = ex.Message;
                return false;
            }

        }

        protected override bool AfterApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea,
            string areaNo, Dictionary<string, object> queryParams)
        {
            // Extra predicates are appended to the base list, so they narrow its results further.
            var predicates = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            var loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (string)queryParams["loginBranchNo"] : "";
            // The area filter needs both isArea and a non-blank areaNo. It keeps branches in that
            // class whose branch_header is "0000".
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                predicates.Add(e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // Only the first four characters of the login branch are used. For example, a
                    // login branch "00011002" gives "0001", and only branches whose branch_no
                    // starts with "0001" match. A login branch of four characters or fewer is used
                    // as it is.
                    string loginPrefix = loginBranchNo.Trim().Length > 4 ? loginBranchNo.Trim().Substring(0, 4) : loginBranchNo.Trim();
                    predicates.Add(e => e.branch_no.Substring(0, 4) == loginPrefix);
                }
                else
                {
                    // A login branch of "0000" sees the branches whose header is "0000" rather
                    // than a prefix match.
                    predicates.Add(e => e.branch_header == "0000");
                }
            }
            return predicates;
        }

    }
}
