/*
 * Supplies the sheet-specific hooks of a generic sheet save, update and approve flow for the KO
 * master and detail DTOs. The Create methods map DTOs onto new t_im_sheet_master and
 * t_im_sheet_detail entities, and the Before hooks recompute each detail's sub_amt before handing
 * off to the base class. The property lists name the columns given to the base for updates, and
 * the Deal methods copy server-assigned values back into the DTO returned to the caller. New
 * sheets get a number from _sheetNoSrv with the "OO" code; approval stamps the operator and
 * current time.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using Quartz;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class KOAppService

    {

        /// <summary>
        /// 外部项目是否传递额外属性
        /// </summary>
        public override bool IsItemAdditionalProps
        {
            // Always true, so this service reports that items carry extra properties.
            get { return true; }
        }



        protected override void BeforeNewSave(Entity.t_im_sheet_master master, List<Entity.t_im_sheet_detail> details,
            string operId, string branchNo)
        {
            // The subtotal is recomputed here, so any sub_amt copied from the DTO in CreateDetail
            // is replaced before the base save runs.
            foreach (Entity.t_im_sheet_detail item in details)
            {
                // A null price or quantity counts as 0, for example price 2.5 and qty 4 give 10,
                // and a null price gives 0.
                item.sub_amt = item.valid_price.GetValueOrDefault()*item.real_qty.GetValueOrDefault();
            }

            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave(Entity.t_im_sheet_master master,
            List<Entity.t_im_sheet_detail> details, List<Entity.t_im_sheet_detail> addedDetails,
            List<Entity.t_im_sheet_detail> deletedDetails, List<Entity.t_im_sheet_detail> updatedDetails, string operId,
            string branchNo)
        {
            // Null added or updated lists become empty lists, so the loops below do not throw and
            // the base receives non-null lists. deletedDetails is passed on as given.
            if (addedDetails == null)
            {
                addedDetails = new List<Entity.t_im_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<Entity.t_im_sheet_detail>();
            }

            // Every row in each list is recomputed. If an item is in more than one list,
            // recomputing it again gives the same value.
            foreach (Entity.t_im_sheet_detail item in details) // 所有明细
            {
                item.sub_amt = item.valid_price.GetValueOrDefault()*item.real_qty.GetValueOrDefault();
            }

            foreach (Entity.t_im_sheet_detail item in addedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault()*item.real_qty.GetValueOrDefault();
            }

            foreach (Entity.t_im_sheet_detail item in updatedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault()*item.real_qty.GetValueOrDefault();
            }

            // The replacement lists, not the original nulls, are passed to the base.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        protected override Entity.t_im_sheet_master CreateNewMaster(KOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master rather than an exception.
            if (dto == null)
            {
                return null;
            }

            Entity.t_im_sheet_master master = new Entity.t_im_sheet_master();

            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            // The sheet number is generated from the "OO" code and the operator's branch, not the
            // DTO's branch_no. The same code is stored in trans_no below.
            master.sheet_no = _sheetNoSrv.GetSheetNo("OO", branchNo);
            // branch_flag takes the operator's branch here, while CreateUpdateMaster sets it from
            // dto.branch_no.
            master.branch_flag = branchNo;
            // A new sheet always starts unapproved with order status Not.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = dto.db_no;
            master.reason_no = dto.reason_no;
            master.trans_no = "OO";
            return master;
        }

        protected override Entity.t_im_sheet_master CreateUpdateMaster(KOMasterDTO dto, string operId, string branchNo)
        {
            // Builds a detached master keyed by dto.sheet_no. Only the fields set here carry DTO
            // values; operator, date and trans_no are not set on update.
            Entity.t_im_sheet_master master = new Entity.t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            // 在数据库中写入供应商代码
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.branch_flag = dto.branch_no;
            master.reason_no = dto.reason_no;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = dto.db_no;
            return master;
        }

        /// <summary>
        /// Copies the sheet number generated in CreateNewMaster, and the master's amount, print
        /// count and time stamp, back to the DTO so the caller sees the saved values.
        /// </summary>
        protected override void DealNewReturnMasterDTO(KOMasterDTO mstDTO, Entity.t_im_sheet_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an update, only the modifier name and the master's time stamp are refreshed on the
        /// DTO.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(KOMasterDTO mstDTO, Entity.t_im_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override Entity.t_im_sheet_detail CreateDetail(string sheetNo, KODetailDTO dto)
        {
            Entity.t_im_sheet_detail detail = new Entity.t_im_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            detail.item_barcode = dto.item_barcode;
            detail.produce_date = dto.produce_date;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_date = dto.valid_date;
            // The DTO's price lands in valid_price, which the Before hooks multiply by real_qty to
            // produce sub_amt.
            detail.valid_price = dto.price;
            return detail;
        }

        /// <summary>
        /// Each expression selects one master property; this list is what the base update is given
        /// as the master columns to write.
        /// </summary>
        protected override List<Expression<Func<Entity.t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<Entity.t_im_sheet_master, object>>> properties =
                new List<Expression<Func<Entity.t_im_sheet_master, object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.db_no);
            properties.Add(e => e.order_man);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.supcust_no);
            properties.Add(e => e.pay_date);
            properties.Add(e => e.work_date);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.reason_no);
            properties.Add(e => e.sale_way);
            return properties;
        }

        /// <summary>
        /// Detail columns handed to the base for updated rows. sub_amt and valid_price are
        /// included, so the recomputed subtotal is among them; flow_id and row_id are not.
        /// </summary>
        protected override List<Expression<Func<Entity.t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<Entity.t_im_sheet_detail, object>>> properties =
                new List<Expression<Func<Entity.t_im_sheet_detail, object>>>();

            properties.Add(e => e.item_no);
            properties.Add(e => e.large_qty);
            properties.Add(e => e.memo);
            properties.Add(e => e.order_qty);
            properties.Add(e => e.orgi_price);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.real_qty);
            properties.Add(e => e.sale_price);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.sub_amt);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.tax);
            properties.Add(e => e.item_barcode);
            properties.Add(e => e.valid_price);
            return properties;
        }

        /// <summary>
        /// Passes straight through to the base, including err by reference.
        /// </summary>
        protected override bool AfterNewSave(Entity.t_im_sheet_master master, List<Entity.t_im_sheet_detail> details,
            string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Passes all detail lists and err unchanged to the base.
        /// </summary>
        protected override bool AfterUpdateSave(Entity.t_im_sheet_master master,
            List<Entity.t_im_sheet_detail> details, List<Entity.t_im_sheet_detail> addedDetails,
            List<Entity.t_im_sheet_detail> deletedDetails, List<Entity.t_im_sheet_detail> updatedDetails, string operId,
            string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId,
                branchNo, ref err);
        }

        protected override Entity.t_im_sheet_master CreateApproveMaster(KOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO returns null, matching CreateNewMaster.
            if (dto == null)
            {
                return null;
            }

            Entity.t_im_sheet_master master = new Entity.t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.db_no = dto.db_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            // The approving operator becomes confirm_man, and work_date is the server's local time
            // at approval.
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            // Marks the master approved; DealApproveReturnMasterDTO then sets isApproved on the
            // DTO.
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        protected override void DealApproveReturnMasterDTO(KOMasterDTO mstDTO, Entity.t_im_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            // confirm_man comes from operId directly, with operName as its display name, while
            // work_date and time_stamp are read from the approved master.
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }
}
