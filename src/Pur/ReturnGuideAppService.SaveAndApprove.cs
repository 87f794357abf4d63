/*
 * Tailors how a return-to-supplier sheet is saved and approved by overriding hooks of the base
 * application service. On a new or updated save, the master and detail column lists limit what an
 * update writes. If any detail item is marked as a bundle (combine_sta "1"), the stored procedure
 * pr_pm_combitem runs on the sheet number before the base post-save step. For approval, a master
 * is built holding only the approval fields. Detail rows whose real and sent quantities are both
 * zero are dropped and that removal is saved. Control then passes to the base logic, and the
 * returned DTO receives the confirmer, work date and time stamp.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 退货出库单应用层基类
    /// </summary>
    public partial class ReturnGuideAppService
    {
        /// <summary>
        /// Master columns that an update save writes; approve_flag and confirm_man are not in this
        /// set and are written only through the approve list below.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> lstProperties = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>();
            lstProperties.Add(e => e.branch_no);
            lstProperties.Add(e => e.memo);          
            lstProperties.Add(e => e.modified_date);
            lstProperties.Add(e => e.modified_id);
            lstProperties.Add(e => e.order_man);
            lstProperties.Add(e => e.sheet_amt);
            lstProperties.Add(e => e.supcust_no);
            lstProperties.Add(e => e.pay_date);        
            lstProperties.Add(e => e.work_date);
            lstProperties.Add(e => e.sheet_amt);
            lstProperties.Add(e => e.voucher_no);
            lstProperties.Add(e => e.sale_way);
            return lstProperties;
        }
        /// <summary>
        /// Detail columns that an update save writes for each changed row.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>>> lstProperties = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>>>();
            lstProperties.Add(e => e.item_no);
            lstProperties.Add(e => e.large_qty);
            lstProperties.Add(e => e.memo);
            lstProperties.Add(e => e.order_qty);
            lstProperties.Add(e => e.orgi_price);
            lstProperties.Add(e => e.produce_date);
            lstProperties.Add(e => e.real_qty);
            lstProperties.Add(e => e.row_id);
            lstProperties.Add(e => e.sale_price);
            lstProperties.Add(e => e.send_qty);
            lstProperties.Add(e => e.sheet_no);
            lstProperties.Add(e => e.sub_amt);
            lstProperties.Add(e => e.tax);
            lstProperties.Add(e => e.valid_price);
            lstProperties.Add(e => e.valid_date);
            lstProperties.Add(e => e.produce_date);
            lstProperties.Add(e => e.item_barcode);
            return lstProperties;
        }


        #region 保存时捆绑商品转换为成分商品
        /// <summary>
        /// 保存后操作
        /// </summary>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Bundle conversion runs before the base post-save step, so the base logic sees the
            // sheet after the stored procedure has run.
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }
        /// <summary>
        /// 修改保存后操作
        /// </summary>
        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        /// <summary>
        /// 判断捆绑状态的商品转换为成分商品
        /// </summary>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
        {
            // Takes the item number of every detail row, duplicates included; Contains on this
            // list becomes an IN filter in the database query.
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            var query = from i in this.Repository.t_bd_item_info
                        where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                        select i.item_no;
            // Only items flagged with combine_sta "1" remain; for example, details A, B and C with
            // only B flagged give ["B"].
            List<string> combineVisualNos = query.ToList();
            if (combineVisualNos != null && combineVisualNos.Count > 0)
            {
                string combineVisualNoStr = "";

                foreach (string combineVisualNo in combineVisualNos)
                {
                    // Builds a comma-joined list whose trailing comma is trimmed below, so "B,D,"
                    // is shown as "B,D".
                    combineVisualNoStr = combineVisualNoStr + combineVisualNo + ",";
                }

                if (!string.IsNullOrEmpty(combineVisualNoStr))
                {
                    // err carries this notice to the caller even though the method still returns
                    // true.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品出库!", combineVisualNoStr.Trim(','));
                }

                // The sheet number is passed as a VarChar(20) parameter after trimming surrounding
                // spaces.
                SqlParameter[] para = new System.Data.SqlClient.SqlParameter[1] { new System.Data.SqlClient.SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20) };
                para[0].Value = master.sheet_no.Trim(); //捆绑商品转换为成分商品

                // The procedure takes only the sheet number, so it works on the whole sheet and
                // not on the flagged item list.
                int result = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", para);

                return true;
            }
            else return true;
        } 
        #endregion


        #region 审核实现

        /// <summary>
        /// Builds a new master from the DTO holding only what approval writes; a null DTO yields
        /// null. The work date is stamped with the current time and trans_no is fixed to "RO".
        /// </summary>
        protected override t_pm_sheet_master CreateApproveMaster(ROMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.voucher_no = dto.voucher_no;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;            
            master.approve_flag = ApproveFlag.Approved;
            master.trans_no = "RO";
            return master;
        }

        /// <summary>
        /// Copies the approval outcome back into the DTO so the caller sees the confirmer's id and
        /// name, the work date and the time stamp.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(ROMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Only these three columns are written on approval, matching the values set in
        /// CreateApproveMaster.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> lstProperties = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>();
            lstProperties.Add(e => e.approve_flag);
            lstProperties.Add(e => e.confirm_man);
            lstProperties.Add(e => e.work_date);
            return lstProperties;
        }

        //审核前，删掉 实际数量 且 送货数量 为0 的记录
        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // A row is dropped only when both quantities are zero; a row with real_qty 0 and
                // send_qty 5 is kept.
                List<t_pm_sheet_detail> deletedDetails = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if (deletedDetails != null && deletedDetails.Count > 0)
                {
                    foreach (t_pm_sheet_detail deletedDetail in deletedDetails)
                    {
                        details.Remove(deletedDetail);
                    }
                    // If every row was dropped, approval stops with an error instead of approving
                    // an empty sheet.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The validator and SaveUpdate receive the dropped rows as the deleted list,
                    // with the other change lists null, so the removal is stored before approval
                    // goes on.
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, deletedDetails, ref err, null))
                        return false;

                    if (!this.SaveUpdate(master, details, null, deletedDetails, null, operId, branchNo, ref err))
                        return false;
                }

                // The base check runs on the pruned list, and it also runs when no row was
                // dropped.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception raised here becomes the error message and a false result.
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Adds no step of its own after approval and returns the base result.
        /// </summary>
        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

    }
}
