/*
 * Customizes the save and approval hooks of the partial DYKTAppService for t_pm_sheet_master
 * sheets and their t_pm_sheet_detail rows. After a new or updated save, detail items flagged
 * combine_sta "1" trigger the stored procedure pr_pm_combitem. When the Open_Auto_Process setting
 * is "1", items flagged "P" trigger pr_pm_autoprocess_combitem. Before approval, rows whose real
 * and sent quantities are both zero are dropped, and the sheet is re-validated and re-saved before
 * the auto-process step and the base check. The remaining overrides build the approved master,
 * fill the returned DTO and list the columns written on detail update, approval and stop.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService
    {
        /// <summary>
        /// 获取明细修改属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_pm_sheet_detail, dynamic>>> GetDetailUpdateProperties()
        {
            // Each lambda names one detail column for the update set; the sheet number and row id
            // are listed alongside the quantity, price, date and memo fields.
            List<Expression<Func<t_pm_sheet_detail, dynamic>>> expressions = new List<Expression<Func<t_pm_sheet_detail, dynamic>>>()
            {
                e=>e.item_no,
                e=>e.large_qty,
                e=>e.memo,
                e=>e.order_qty,
                e=>e.orgi_price,
                e=>e.produce_date,
                e=>e.real_qty,
                e=>e.row_id,
                e=>e.sale_price,
                e=>e.send_qty,
                e=>e.sheet_no,
                e=>e.sub_amt,
                e=>e.tax,
                e=>e.valid_price
            };
            return expressions;
        }

        /// <summary>
        /// 新增保存后操作
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">登陆分支机构</param>
        /// <param name="err">错误信息</param>
        /// <returns></returns>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            //是否组合商品要货转换成成分商品
            if (!CombineStaToComponent(master, details, ref err)) return false;

            // The setting is read on every call with "0" as its default, so the auto-process
            // conversion runs only when Open_Auto_Process is stored as exactly "1", while the
            // combine conversion above runs regardless.
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
            {
                //是否自动加工商品要货转换成成分商品
                if (!AutoProcessToComponent(master, details, ref err)) return false;
            }

            // The base hook is reached only after both conversion calls have returned true.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 更新保存后操作
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">登陆分支机构</param>
        /// <param name="err">错误信息</param>
        /// <returns></returns>
        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            //是否组合商品要货转换成成分商品
            if (!CombineStaToComponent(master, details, ref err)) return false;

            // Same order as AfterNewSave: combine conversion, optional auto-process conversion,
            // then the base hook; the conversions look only at the full details list, not at the
            // added, deleted or updated lists.
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
            { 
                //是否自动加工商品要货转换成成分商品
                if (!AutoProcessToComponent(master, details, ref err)) return false;
            }

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 组合商品要货转换成成分商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
        {
            IQueryable<string> query = null;

            // Item numbers come from every detail row, duplicates included; Contains below becomes
            // a SQL IN filter, so an empty details list matches nothing and no procedure is
            // called.
            List<string> itemNos = details.Select(e => e.item_no).ToList();

            query = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);

            List<string> itemNoCombines = query.ToList();

            if (itemNoCombines != null && itemNoCombines.Count > 0)
            {
                // For example, matched items A01 and C03 join to "A01,C03", which err carries
                // while the method still returns true.
                string many_item_nos = string.Join(",", itemNoCombines.ToArray());

                err = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品做要货!", many_item_nos);

                var param = new System.Data.SqlClient.SqlParameter[]{
                                                                     new System.Data.SqlClient.SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20)
                                                                    };
                // The procedure receives only the trimmed sheet number, declared as VarChar(20),
                // so it works from the rows stored for that sheet rather than from the in-memory
                // details; master.sheet_no must be non-null here.
                param[0].Value = master.sheet_no.Trim();

                int result = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", param);

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// 自动加工商品要货转换成成分商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
        {
            IQueryable<string> query = null;

            List<string> itemNos = details.Select(e => e.item_no).ToList();

            // Same flow as CombineStaToComponent, but it selects items flagged combine_sta "P" and
            // calls pr_pm_autoprocess_combitem with the same single parameter.
            query = Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);

            List<string> itemNoCombines = query.ToList();

            if (itemNoCombines != null && itemNoCombines.Count > 0)
            {
                string many_item_nos = string.Join(",", itemNoCombines.ToArray());

                err = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品做要货!", many_item_nos);

                var param = new System.Data.SqlClient.SqlParameter[]{
                                                                     new System.Data.SqlClient.SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20)
                                                                    };
                param[0].Value = master.sheet_no.Trim();

                int result = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_autoprocess_combitem @sheet_no", param);

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Builds a fresh master holding the identifying fields copied from the DTO plus the
        /// approval stamp; a null DTO yields null.
        /// </summary>
        protected override t_pm_sheet_master CreateApproveMaster(DYKTMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            // The DTO's sup_no is stored as supcust_no.
            master.supcust_no = dto.sup_no;
            master.valid_date = dto.valid_date;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            //审核
            master.confirm_man = operId;
            // work_date takes the server's local time at approval, and DealApproveReturnMasterDTO
            // later copies this same value back into the DTO.
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            // trans_no is fixed to "DY" on every master built here.
            master.trans_no = "DY";

            return master;
        }

        protected override void DealApproveReturnMasterDTO(DYKTMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies back the values set in CreateApproveMaster so the caller sees the stored work
            // date and time stamp; the operator name comes from the argument, since the master
            // holds only the id.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        protected override List<Expression<Func<t_pm_sheet_master, dynamic>>> GetMasterApproveProperties()
        {
            // These three columns are exactly the approval fields set in CreateApproveMaster.
            return new List<Expression<Func<t_pm_sheet_master, dynamic>>>()
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
            };
        }

        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //removeZeroData
                List<t_pm_sheet_detail> delDetailList = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                // Zero rows were gathered above; for example, with three rows of which one has
                // zero in both quantities, that row is removed from details, leaving two, and it
                // is passed as the deleted list to validation and SaveUpdate.
                if (delDetailList != null && delDetailList.Count > 0)
                {
                    foreach (t_pm_sheet_detail item in delDetailList)
                    {
                        details.Remove(item);
                    }
                    // If every row was zero, the sheet would be left with no details, so approval
                    // stops with an error before anything is saved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    //1.SheetValidator.ValidateBeforeUpdateSave
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delDetailList, ref err))
                    {
                        // Returning here leaves the database untouched, because the zero rows were
                        // removed only from the in-memory list and SaveUpdate has not run yet.
                        return false;
                    }
                    //2.更新数据
                    if (!SaveUpdate(master, details, null, delDetailList, null, operId, branchNo, ref err))
                    {
                        // After this save, the stored sheet no longer holds the zero rows, which
                        // matters because the auto-process procedure below reads the stored sheet
                        // by its number.
                        return false;
                    }
                }

                //是否自动加工商品要货转换成成分商品
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
                {
                    // Unlike the save hooks, approval does not repeat the combine conversion; only
                    // the optional auto-process conversion runs.
                    if (!AutoProcessToComponent(master,details, ref err)) return false;
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception from the removal, validation, save, procedure call or base hook
                // becomes err and a false result instead of propagating.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds nothing to the base approval follow-up.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }


        protected override List<Expression<Func<t_pm_sheet_master, dynamic>>> GetMasterStopProperties()
        {
            // Stopping a sheet writes only order_status.
            return new List<Expression<Func<t_pm_sheet_master, dynamic>>>()
            {
                e=>e.order_status
            };
        }


    }
}
