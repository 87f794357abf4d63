/*
 * Supplies the base sheet service with the master and detail columns an update writes, runs extra
 * steps after a save, and builds the master used for approval. After a new or updated save,
 * bundled items (combine_sta "1") are expanded by one stored procedure. If the Open_Auto_Process
 * setting is "1", auto-process items (combine_sta "P") are then expanded by a second procedure.
 * Only after both does the base hook run, and any step returning false stops the chain with its
 * message in err. Updates are refused first when the stored sheet's check_flag is "1".
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.GARRITIX;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {

        /// <summary>
        /// Selectors for the master columns written on update, handed back to the base class; a
        /// selector may wrap a column in a null-to-zero expression.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_im_sheet_master, object>>>
            {
                e=>e.branch_no, 
                e=>e.memo,
                e=>e.order_man,
                e=> e.sheet_amt,
                e=> e.supcust_no,
                e=> e.pay_date,
                e=>e.work_date,
                e=> e.sheet_amt==null?0:e.sheet_amt,
                e=> e.voucher_no,
                e=> e.sale_way,
                e=> e.d_branch_no,
                e=>e.other_appr_man
            };
        }

        /// <summary>
        /// Detail-side selector list; real_qty and sub_amt go through a null-to-zero expression
        /// rather than a plain member access.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_im_sheet_detail, object>>>
            {
                e=>e.item_no,
                e=> e.large_qty,
                e=> e.memo,
                e=> e.order_qty,
                e=> e.orgi_price,
                e=>e.produce_date,
                e=> e.real_qty==null?0:e.real_qty,
                e=>e.sale_price,
                e=>e.sheet_no,
                e=> e.sub_amt==null?0:e.sub_amt,
                e=>e.valid_date,
                e=>e.tax,
                e=>e.valid_price,
                e=>e.item_barcode
            };
        }
        
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Order matters: bundled items are expanded before auto-process items, and both before
            // the base hook, so a false result skips everything after it.
            if(!CombineStaToComponent(master, details, ref err))
                return false;
            //执行auto_process商品自动加工
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                // The setting is read with default "0", so auto-processing runs only when it is
                // stored as exactly "1".
                if(!AutoProcessToComponent(master, details, ref err))
                    return false;;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Reads the stored row by sheet_no, so check_flag reflects the database, not the
            // incoming master.
            var vouNO = Repository.t_im_sheet_master.FirstOrDefault(t => t.sheet_no == master.sheet_no);
            if (vouNO.check_flag == "1")
            {
                // Refuses the save with a message that the sheet already has a review sheet and
                // can't be modified.
                err = "单据已做复核单，不能再进行修改!";
                return false;
            }
            if(!CombineStaToComponent(master, details, ref err))
                return false;
            //执行auto_process商品自动加工
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if(!AutoProcessToComponent(master, details, ref err))
                    return false;;
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        
        /// <summary>
        /// 捆绑商品转换到component表
        /// </summary>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
             
            //判断商品是否已经有捆绑属性
            var itemNos = details.Select(e => e.item_no).ToList();
            // Only item numbers present in the details whose item record has combine_sta "1" are
            // returned; an empty result skips the procedure.
            var hadCombineItemneos = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var lstItemNo = hadCombineItemneos.ToList();
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                string strItemNos = string.Join(",", lstItemNo.ToArray());
                // msg is filled with a notice listing the items, for example "A01,B02", even
                // though the method still returns true, so the caller's err holds this text on
                // success.
                msg = $"商品【{strItemNos}】是捆绑商品，将被转换成成分商品出库!";

                SqlParameter[] parms =
                {
                   new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20),
                   new SqlParameter("@tempsheet_no", System.Data.SqlDbType.VarChar, 20)
                };

                // The procedure gets the trimmed sheet number and an empty temp sheet number, both
                // as VarChar(20); it works on the whole sheet, and the item list only decides
                // whether to call it.
                parms[0].Value = master.sheet_no.Trim();
                parms[1].Value = string.Empty;
                var result = Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", parms);
                // Re-reads the row without tracking so master.time_stamp picks up the value left
                // after the procedure changed the sheet.
                var vouNO = Repository.t_im_sheet_master.AsNoTracking().FirstOrDefault(e => e.sheet_no == master.sheet_no);
                if (vouNO != null)
                {
                    master.time_stamp = vouNO.time_stamp;
                }
                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// 自动加工到component表
        /// </summary>
        private bool AutoProcessToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            //判断商品是否为自动加工商品
            var itemNos = details.Select(e => e.item_no).ToList();
            // Same check as for bundled items but for combine_sta "P".
            var hadCombineItemneos = Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var lstItemNo = hadCombineItemneos.ToList();
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                string strItemNos = string.Join(",", lstItemNo.ToArray());
                msg = $"商品【{strItemNos}】是自动加工商品，将被转换成成分商品出库!";

                SqlParameter[] parms =
                {
                   new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20),
                   new SqlParameter("@tempsheet_no", System.Data.SqlDbType.VarChar, 20)
                };

                parms[0].Value = master.sheet_no.Trim();
                parms[1].Value = string.Empty;
                // Unlike the bundled case, time_stamp is not refreshed after this procedure.
                var result = Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", parms);
                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// A null DTO yields null. Otherwise, the master is marked approved by operId at the
        /// current time with trans_no "DO", and supcust_no comes from the DTO's sup_no.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(DOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new t_im_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no = dto.d_branch_no,
                voucher_no = dto.voucher_no,
                sheet_amt = dto.sheet_amt,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                order_status = OrderStatus.Not,
                trans_no = "DO",
            };
            // A voucher such as "MD001" marks the sheet with md_flag "1" and order status OK;
            // any other keeps the sheet open.
            if (!string.IsNullOrEmpty(dto.voucher_no) && dto.voucher_no.StartsWith("MD"))
            {
                master.md_flag = "1";
                master.order_status = OrderStatus.OK;
            }
            return master;
        }

        /// <summary>
        /// Copies approval results back to the DTO so the caller sees the new work_date, approver
        /// and time_stamp taken from the saved master.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(DOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }
}
