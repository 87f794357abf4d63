/*
 * Overrides hooks of a base sheet service for one kind of master/detail sheet. The first two
 * methods list which master and detail properties an update covers, and the after-update hook adds
 * nothing of its own. For stopping a sheet, CreateStopMaster builds a minimal master,
 * GetMasterStopProperties names the three columns the stop writes, and DealStopReturnMasterDTO
 * copies the results back onto the caller's DTO.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService


    {
        /// <summary>
        /// order_status, sheet_no and time_stamp are not in this list, so status, key and stamp are
        /// outside the columns named for a master update.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>>{
                e => e.branch_no,
                e => e.memo,
                e => e.modified_date,
                e => e.modified_id,
                e => e.order_man,
                e => e.sheet_amt,
                e => e.supcust_no,
                e => e.pay_date,
                e => e.car_id,
                e => e.pay_way,
                e => e.other1,
                e => e.dis_amt,
                e => e.voucher_no,
                e => e.discount,
                e => e.delivery_date
            };
        }

        /// <summary>
        /// Unlike the master list, this one includes the key fields sheet_no and row_id alongside
        /// quantities, prices, dates and barcode.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_detail, object>>>{
                e => e.item_no,
                e => e.large_qty,
                e => e.memo,
                e => e.order_qty,
                e => e.orgi_price,
                e => e.num1,
                e => e.valid_price,
                e => e.real_qty,
                e => e.row_id,
                e => e.sale_price,
                e => e.send_qty,
                e => e.sheet_no,
                e => e.sub_amt,
                e => e.tax,
                e => e.memo1,
                e => e.memo2,
                e => e.produce_date,
                e => e.valid_date,
                e => e.item_barcode,
                e => e.cost_price
            };
        }

        /// <summary>
        /// Passes every argument unchanged to the base, including err by reference, so any error
        /// text the base sets reaches the caller.
        /// </summary>
        protected override bool AfterUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        protected override t_wm_sheet_master CreateStopMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields null rather than a master, so callers must allow for a null
            // result.
            if (dto == null)
                return null;
            // Only the key, the DTO's time_stamp, the operator, the local current time and the
            // Stop status are set; every other field keeps its default.
            var mst = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = EVMETOR.ESHOP5.Domain.Core.OrderStatus.Stop
            };
            return mst;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>> GetMasterStopProperties()
        {
            // These are exactly the fields CreateStopMaster fills besides sheet_no and time_stamp.
            return new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>>{
                e=>e.order_status,
                e => e.modified_date,
                e => e.modified_id
            };
        }

        protected override void DealStopReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Neither mstDTO nor master is checked for null before being dereferenced.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            // The stamp is read back from master, so the DTO gets whatever value master holds at
            // this point.
            mstDTO.time_stamp = master.time_stamp;
        }
    }
}
