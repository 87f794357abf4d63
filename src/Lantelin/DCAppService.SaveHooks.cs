/*
 * Hooks into a check sheet's save cycle, with a master and its detail rows. Before an update it
 * totals the detail rows into the master amount and moves the quote flag from the previously
 * linked check record to the newly linked one. It also limits which columns an update writes.
 * After a new or updated save it merges the sta details and, if the setting allows, runs
 * auto-processing, before handing over to the base class.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService : BaseSheetAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO,
        t_im_check_master, t_im_check_detail>
    {

        protected override void BeforeUpdateSave(t_im_check_master master, List<t_im_check_detail> details, List<t_im_check_detail> addedDetails,
           List<t_im_check_detail> deletedDetails, List<t_im_check_detail> updatedDetails, string operId, string branchNo)
        {
            // Base processing runs first, so the total and flag changes below follow whatever it
            // did.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal? mstQty;
            
            // Null quantity or price counts as 0: rows (3, 2.5) and (null, 4) give 7.5 + 0 = 7.5.
            mstQty = 0;
            foreach (var detail in details)
            {
                mstQty += (detail.real_qty ?? 0) * (detail.sale_price ?? 0); ;
            }
            // Read from the repository, not from master, so voucher_no here is the value stored
            // before this update.
            var former=this.Repository.t_im_check_master.FirstOrDefault(p => p.sheet_no == master.sheet_no);
            var vm = new t_im_checkrecord_master();
            // The old voucher is cleared before the new one is set, so if the voucher is unchanged
            // the record still ends with "1".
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
            // Commits the flag changes on their own, ahead of the master update the base class
            // writes.
            Repository.Save();
            // The total is written to sheet_amt, which is among the master update properties and
            // so gets persisted.
            master.sheet_amt = mstQty;
        }

        /// <summary>
        /// Only these master columns are written on update; any other column keeps its stored
        /// value.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_check_master, object>>> GetMasterUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_im_check_master, object>>>
            {
                e=>e.branch_no,
                e=>e.memo,e=>e.sheet_amt,e=>e.work_date,e=>e.sheet_amt,e=>e.oper_range,e=>e.check_cls,e=>e.voucher_no,
            };
        }

        /// <summary>
        /// Only these detail columns are written for updated rows.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_check_detail, object>>> GetDetailUpdateProperties()
        {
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

             // The setting defaults to "0", so auto-processing runs only when it is explicitly
             // "1".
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
