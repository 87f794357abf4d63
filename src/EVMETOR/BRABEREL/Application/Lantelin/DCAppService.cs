using EVMETOR.BRABEREL.Application.Core;
using EVMETOR.BRABEREL.Domain.Admin.Contract;
using EVMETOR.BRABEREL.Domain.Bas.Contract;
using EVMETOR.BRABEREL.Domain.Common.Contract;
using EVMETOR.BRABEREL.Domain.Core;
using EVMETOR.BRABEREL.Domain.Lantelin.Contract;
using EVMETOR.BRABEREL.Domain.Lantelin.Implement;
using EVMETOR.BRABEREL.Domain.Admin.Implement;
using EVMETOR.BRABEREL.Domain.Bas.Implement;
using EVMETOR.BRABEREL.Domain.Common.Implement;
using EVMETOR.BRABEREL.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.BRABEREL.Application.Lantelin
{
    public partial class DCAppService : BaseSheetAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO,
        t_im_check_master, t_im_check_detail>
    {
        private IDCSetting _crSetSrv;
        private ISheetNoService _sheetNoSrv;
        private IPriceService _priceSrv;
        private IOperGrantService _grantSrv;
        private IBranchService _branchSrv;

        public DCAppService()
            : base(new DCValidator())
        {
            _crSetSrv = new DCSetting();
            _sheetNoSrv = new SheetNoService();
            _priceSrv = new PriceService();
            _grantSrv = new OperGrantService();
            _branchSrv = new BranchService();
        }

        protected virtual IDCValidator Validator { get { return (IDCValidator)SheetValidator; } }

        protected override void BeforeNewSave(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? mstQty;
            mstQty = 0;
            foreach (var detail in details)
            {
                // Same total as on update: null quantity or price counts as 0, and an empty detail
                // list gives 0.
                mstQty += (detail.real_qty ?? 0) * (detail.sale_price ?? 0); ;
            }

             
            master.sheet_amt = mstQty;

        }


        protected override void BeforeUpdateSave(t_im_check_master master, List<t_im_check_detail> details, List<t_im_check_detail> addedDetails,
           List<t_im_check_detail> deletedDetails, List<t_im_check_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal? mstQty;
            
            mstQty = 0;
            foreach (var detail in details)
            {
                mstQty += (detail.real_qty ?? 0) * (detail.sale_price ?? 0); ;
            }
            // Reads the stored sheet before this update is applied, so former.voucher_no is the
            // voucher the sheet was linked to until now.
            var former=this.Repository.t_im_check_master.FirstOrDefault(p => p.sheet_no == master.sheet_no);
            var vm = new t_im_checkrecord_master();
            // The previously linked count record is released first and the new one is marked after
            // it. When the voucher is unchanged, both steps hit the same record and it ends marked
            // "1".
            if (!String.IsNullOrEmpty(former.voucher_no))
            {
                vm = this.Repository.t_im_checkrecord_master.FirstOrDefault(p => p.sheet_no == former.voucher_no);
                vm.is_quote = "0";
                Repository.Update(vm);

            }
            if (!String.IsNullOrEmpty(master.voucher_no))
            {
                vm = this.Repository.t_im_checkrecord_master.FirstOrDefault(p => p.sheet_no == master.voucher_no);
                vm.is_quote = "1";
                Repository.Update(vm);

            }
            // Commits the count record flags here, ahead of the sheet save itself.
            Repository.Save();
            master.sheet_amt = mstQty;
        }

        

        protected override t_im_check_master CreateNewMaster(DCMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields no master.
            if (dto == null)
                return null;
            var master = new t_im_check_master();
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.check_no = dto.check_no ?? "";
            master.voucher_no = dto.voucher_no;
            master.oper_range = "4";
			master.check_cls = dto.check_cls;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            // The sheet number is drawn from the "DC" series for the operator's branch, not for
            // dto.branch_no.
            master.sheet_no =_sheetNoSrv.GetSheetNo("DC", branchNo);
            // branchNo must have at least 4 characters, or Substring throws.
            master.branch_flag=branchNo.Substring(0,4);

            master.approve_flag = ApproveFlag.NotApproved;
            master.trans_no = "DC";
            master.voucher_no = dto.voucher_no;

            return master;

        }

        protected override t_im_check_master CreateUpdateMaster(DCMasterDTO dto, string operId, string branchNo)
        {

            var master = new t_im_check_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.check_no = dto.check_no ?? "";
            master.voucher_no = dto.voucher_no;
            master.oper_range = "4";
			master.check_cls = dto.check_cls;
            // Same 4-character rule on branchNo as for a new sheet.
            master.branch_flag = branchNo.Substring(0,4);
            master.memo = dto.memo;
            master.time_stamp = dto.time_stamp;
            // Every update puts the sheet back to not approved.
            master.approve_flag = ApproveFlag.NotApproved;

            return master;
        }

        protected override void DealNewReturnMasterDTO(DCMasterDTO mstDTO, t_im_check_master master,
            string operId, string operName, string branchNo, string branchName)
        {

            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
           
        }

        protected override void DealUpdateReturnMasterDTO(DCMasterDTO mstDTO, t_im_check_master master, string operId, string operName, string branchNo, string branchName)
        {

            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override t_im_check_detail CreateDetail(string sheetNo, DCDetailDTO dto)
        {
            var detail = new t_im_check_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.memo = dto.memo;
            detail.sale_price = dto.sale_price;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            detail.item_barcode = dto.item_barcode;
            // The stored in_price comes from the DTO's cost_price.
            detail.in_price = dto.cost_price;
            detail.stock_qty = dto.stock_qty;
			detail.memo = dto.memo;
            return detail;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_im_check_master, object>>> GetMasterUpdateProperties()
        {
            // Lists the master columns an update is meant to write.
            return new List<System.Linq.Expressions.Expression<Func<t_im_check_master, object>>>
            {
                e=>e.branch_no,
                e=>e.memo,e=>e.sheet_amt,e=>e.work_date,e=>e.sheet_amt,e=>e.oper_range,e=>e.check_cls,e=>e.voucher_no,
            };
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_im_check_detail, object>>> GetDetailUpdateProperties()
        {
            // Lists the detail columns an update is meant to write.
            return new List<System.Linq.Expressions.Expression<Func<t_im_check_detail, object>>>
            {
                e=>e.row_id,
                e=>e.item_no,
                e=>e.memo,
                e=>e.sheet_no,
                e=>e.real_qty,
                e=>e.sale_price,
                e=>e.item_barcode,
                e=>e.produce_date,e=>e.valid_date,e=>e.in_price,e=>e.stock_qty
            };
        }

        protected override bool AfterNewSave(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {

            //合并sta_detal
            if (!CombineStaToComponent(master, details, ref err))
                return false;

             // Auto processing runs only when the system value is exactly "1". The default "0"
             // leaves it off.
             if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
             {
                 if (!AutoProcessToComponent(master, details, ref err))
                     return false;
             }


            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_im_check_master master, List<t_im_check_detail> details, List<t_im_check_detail> addedDetails, List<t_im_check_detail> deletedDetails, List<t_im_check_detail> updatedDetails, string operId, string branchNo, ref string err)
        {

            //合并sta_detal
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }


            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err); ;

        }



     


    }



}
