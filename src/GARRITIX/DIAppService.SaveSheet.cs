/*
 * Supplies the DI-specific steps of a master/detail sheet save by overriding hooks of the base
 * class. The hooks map incoming DTOs to sheet master and detail entities, and give a new master a
 * generated sheet number and fixed status values. Before a save they set each detail's sub_amt to
 * price times quantity. After a save they copy stored master values back to the DTO returned to
 * the caller. The constructor creates its own service instances and passes a DIValidator to the
 * base constructor.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Cache;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DIAppService
    {
        private IDISetting _diSetSrv;
        /// <summary>
        /// Issues the sheet numbers that CreateNewMaster assigns to new masters.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private IDOSetting _doSetSrv;
        private ICache _cache;
        public DIAppService()
            : base(new DIValidator())
        {
            _diSetSrv = new DISetting();
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
            _cache = new Cache();
        }

        /// <summary>
        /// Casts the base class's SheetValidator, which the constructor sets to a DIValidator, and
        /// throws InvalidCastException if that object does not implement IDIValidator.
        /// </summary>
        protected virtual IDIValidator Validator
        {
            get {
                return (IDIValidator)SheetValidator;
            }
        }

        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            // This recomputation replaces any sub_amt copied from the DTO in CreateDetail, and a
            // missing price or quantity counts as zero: price 2.5 and qty 4 give 10, and a null
            // price gives 0.
            foreach (t_im_sheet_detail det in details)
            {
                det.sub_amt = det.valid_price.GetValueOrDefault() * det.real_qty.GetValueOrDefault();
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }
        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists become empty lists so the loops below don't throw, and
            // the base receives these empty lists rather than null; details is not checked in the
            // same way.
            if (addedDetails == null)
            {
                addedDetails = new List<t_im_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_im_sheet_detail>();
            }
            t_im_sheet_detail det;
            foreach (var item in details)
            {
                det = item;
                det.sub_amt = det.valid_price.GetValueOrDefault() * det.real_qty.GetValueOrDefault();
            }
            // Each list that reaches the base gets the same price-times-quantity total;
            // deletedDetails is passed on unchanged.
            foreach (var item in addedDetails)
            {
                det = item;
                det.sub_amt = det.valid_price.GetValueOrDefault() * det.real_qty.GetValueOrDefault();
            }
            foreach (var item in updatedDetails)
            {
                det = item;
                det.sub_amt = det.valid_price.GetValueOrDefault() * det.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        protected override t_im_sheet_master CreateNewMaster(DIMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master, with no sheet number drawn.
            if (dto == null)
                return null;

            t_im_sheet_master m = new t_im_sheet_master();
            m.branch_no = dto.branch_no;
            m.order_man = dto.order_man;
            m.memo = dto.memo;
            m.supcust_no = dto.sup_no;
            m.d_branch_no = dto.d_branch_no;
            m.oper_date = dto.oper_date;
            m.oper_id = operId;
            m.time_stamp = dto.time_stamp;
            m.voucher_no = dto.voucher_no;
            // The number comes from the operator's branchNo with the "DI" prefix, not from
            // dto.branch_no; the same branchNo also goes into branch_flag.
            m.sheet_no = _sheetNoSrv.GetSheetNo("DI", branchNo);
            m.branch_flag = branchNo;
            // Every new sheet starts not approved, with order status Not and the fixed db_no and
            // trans_no values set below.
            m.approve_flag = ApproveFlag.NotApproved;
            m.order_status = OrderStatus.Not;
            m.db_no = "+";
            m.trans_no = "DI";
            m.package_list = dto.package_list;
            return m;
        }

        /// <summary>
        /// Unlike CreateNewMaster, this builds a partial master that keeps the DTO's existing
        /// sheet_no and has no null check, so a null dto throws NullReferenceException.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(DIMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master m = new t_im_sheet_master();
            m.sheet_no = dto.sheet_no;
            m.branch_no = dto.branch_no;
            m.d_branch_no = dto.d_branch_no;
            m.voucher_no = dto.voucher_no;
            m.memo = dto.memo;
            m.supcust_no = dto.sup_no;
            m.order_man = dto.order_man;
            m.time_stamp = dto.time_stamp;
            m.approve_flag = ApproveFlag.NotApproved;
            m.trans_no = "DI";
            m.package_list = dto.package_list;
            return m;
        }

        protected override void DealNewReturnMasterDTO(DIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Sends back the server-side values the caller did not supply, chiefly the generated
            // sheet_no, plus time_stamp, sheet_amt and print_num.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.package_list = master.package_list;
        }

        protected override void DealUpdateReturnMasterDTO(DIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.package_list = master.package_list;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.package_list = master.package_list;
        }

        /// <summary>
        /// The DTO's price goes into valid_price, which the save hooks use for sub_amt.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, DIDetailDTO dto)
        {
            t_im_sheet_detail det = new t_im_sheet_detail();
            det.flow_id = dto.flow_id;
            det.row_id = dto.row_id;
            det.item_no = dto.item_no;
            det.large_qty = dto.large_qty;
            det.memo = dto.memo;
            det.real_qty = dto.real_qty;
            det.sheet_no = sheetNo;
            det.sub_amt = dto.sub_amt;
            det.tax = dto.tax;
            det.sale_price = dto.sale_price;
            det.valid_price = dto.price;
            det.produce_date = dto.produce_date;
            det.item_barcode = dto.item_barcode;
            det.valid_date = dto.valid_date;
            return det;
        }

        /// <summary>
        /// Each call builds a new list of property selectors on t_im_sheet_master and hands it to
        /// the base update logic.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> plist = new List<Expression<Func<t_im_sheet_master, object>>>();
            plist.Add(e => e.branch_no);
            plist.Add(e => e.d_branch_no);
            plist.Add(e => e.memo);
            plist.Add(e => e.order_man);
            plist.Add(e => e.sheet_amt);
            plist.Add(e => e.supcust_no);
            plist.Add(e => e.pay_date);
            plist.Add(e => e.work_date);
            plist.Add(e => e.sheet_amt);
            plist.Add(e => e.voucher_no);
            plist.Add(e => e.sale_way);
            plist.Add(e => e.package_list);
            return plist;
        }
    }

}
