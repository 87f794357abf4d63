/*
 * Maps MI sheet DTOs onto master and detail entities through overrides that the base service calls
 * when saving. CreateNewMaster builds a new master whose sheet number comes from the sheet-number
 * service, keyed by "MI" and the caller's branch. CreateUpdateMaster instead keeps the sheet
 * number and operator carried in the DTO. CreateDetail stamps every detail row with the sheet
 * number it is given, so callers should pass the master's number. The two property lists name the
 * columns written when an existing sheet is updated.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MIAppService
    {
        private EVMETOR.ESHOP5.Domain.Common.Contract.ISheetNoService _sheetNoSrv;
        private EVMETOR.ESHOP5.Domain.Common.Contract.IPriceService _priceSrv;

        /// <summary>
        /// Concrete services are created here rather than injected, so every instance gets its own
        /// sheet-number and price service.
        /// </summary>
        public MIAppService()
            : base(new MIValidator())
        {
            _MISetSrv = new MISetting();
            _sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();
            _priceSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.PriceService();
        }




        protected override t_ms_sheet_master CreateNewMaster(MIMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master instead of an exception; CreateUpdateMaster and
            // CreateDetail dereference their DTO without this check and throw
            // NullReferenceException on null.
            if (dto == null)
                return null;

            t_ms_sheet_master master = new t_ms_sheet_master();

            // The master's combined item number is taken from the DTO's bom_item_no field.
            master.comb_item_no = dto.bom_item_no;
            master.com_item_qty = dto.com_item_qty;
            master.price = dto.price;
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.bom_branch_no = dto.bom_branch_no;
            {
                master.trans_flag = "";
                master.trans_no = "MI";
                master.db_no = "+";
                master.oper_date = dto.oper_date;
                // A new sheet records the operId argument, whereas an update takes the operator
                // from the DTO.
                master.oper_id = operId;
                master.time_stamp = dto.time_stamp;
                // The branchNo argument, not dto.branch_no, selects the numbering, so each call
                // asks for a fresh number under that branch.
                master.sheet_no = this._sheetNoSrv.GetSheetNo("MI", branchNo);
                master.branch_flag = "";
                master.approve_flag = ApproveFlag.NotApproved;
                master.order_status = OrderStatus.Not;
            }
            return master;
        }

        protected override t_ms_sheet_master CreateUpdateMaster(MIMasterDTO dto, string operId, string branchNo)
        {
            t_ms_sheet_master master = new t_ms_sheet_master();

            master.comb_item_no = dto.bom_item_no;
            master.com_item_qty = dto.com_item_qty;
            master.price = dto.price;
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.bom_branch_no = dto.bom_branch_no;
            {
                master.trans_flag = "";
                master.trans_no = "MI";
                master.db_no = "+";
                master.oper_date = dto.oper_date;
                master.oper_id = dto.oper_id;
                master.time_stamp = dto.time_stamp;
                // Reusing the DTO's sheet number ties the update to the existing sheet rather than
                // drawing a new number.
                master.sheet_no = dto.sheet_no;
                master.branch_flag = "";
                master.approve_flag = ApproveFlag.NotApproved;
                master.order_status = OrderStatus.Not;
            }
            return master;
        }



        protected override t_ms_sheet_detail CreateDetail(string sheetNo, MIDetailDTO dto)
        {
            t_ms_sheet_detail detail = new t_ms_sheet_detail();

            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            // A missing production date falls back to the local time at the moment the detail is
            // built.
            detail.produce_date = dto.produce_date ?? DateTime.Now;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.branch_no = dto.branch_no;
            detail.bom_no = dto.bom_no;
            // valid_price is filled from the DTO's price field.
            detail.valid_price = dto.price;

            return detail;
        }

        /// <summary>
        /// Each expression picks one master column to write on update; sheet_no, oper_date,
        /// time_stamp, approve_flag and order_status are not in the list.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, object>>> GetMasterUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, object>>>
            {
                e => e.branch_no,
                e=>e.memo,
                e=> e.db_no,
                e=>e.oper_id,
                e=>e.order_man,
                e=>e.sheet_amt,
                e => e.bom_branch_no,
                e=> e.work_date,
                e=>e.sheet_amt,
                e=>e.price,
                e=>e.comb_item_no,
                e=>e.com_item_qty
            };
        }

        /// <summary>
        /// Unlike the master list, this detail list includes sheet_no, so a detail's sheet number
        /// is written on update.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_ms_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_ms_sheet_detail, object>>>
            {
                e => e.item_no,
                e=>e.large_qty,
                e=>e.memo,
                e=>e.order_qty,
                e=>e.orgi_price,
                e=>e.produce_date,
                e=>e.real_qty,
                e=>e.sale_price,
                e=>e.sheet_no,
                e=>e.sub_amt,
                e=>e.tax,
                e=>e.valid_price
            };
        }
    }
}
