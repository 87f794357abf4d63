/*
 * Adjusts the base sheet service's save pipeline for this check sheet. Before a new or updated
 * save, it totals real quantity times sale price into the master amount. An update also moves the
 * quote mark from the previously referenced check record to the newly referenced one. The class
 * builds the master entity from the DTO, fills the returned DTO after a new save, and lists the
 * columns written on update. After either save it runs the combine step and, when the
 * "Open_Auto_Process" setting is "1", the auto-process step, before handing back to the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService
    {
        

        /// <summary>
        /// The cast throws InvalidCastException if the base validator is not an ICRValidator.
        /// </summary>
        protected virtual ICRValidator Validator
        {
            get { return (ICRValidator)base.SheetValidator; }
        }
        protected override void BeforeNewSave(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            // A null quantity or price counts as zero. For example, rows (2, 3.5), (4, 1) and (5,
            // null) total 7 + 4 + 0 = 11.
            decimal? iSumMoney = 0;
            foreach (var item in details)
            {
                iSumMoney = iSumMoney + (item.real_qty ?? 0) * (item.sale_price ?? 0);
            }
            master.sheet_amt = iSumMoney;

        }
        protected override void BeforeUpdateSave(t_im_check_master master, List<t_im_check_detail> details, List<t_im_check_detail> addedDetails, List<t_im_check_detail> deletedDetails, List<t_im_check_detail> updatedDetails, string operId, string branchNo)
        {

            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            // The total is computed here but assigned to the master only after the quote flags are
            // committed.
            decimal? iSumMoney = 0;
            foreach (var item in details)
            {
                iSumMoney = iSumMoney + (item.real_qty ?? 0) * (item.sale_price ?? 0);
            }
            //修改单据的时候必须删除之前的引用进去的盘点单据
            t_im_check_master former = this.Repository.t_im_check_master.FirstOrDefault(p => p.sheet_no == master.sheet_no);
            t_im_checkrecord_master mstrow = new t_im_checkrecord_master();
            // The old reference is unmarked before the new one is marked. If the voucher is
            // unchanged, the same record goes to "0" and then "1", so it ends up marked as quoted.
            if (!String.IsNullOrEmpty(former.voucher_no))
            {
                mstrow = this.Repository.t_im_checkrecord_master.FirstOrDefault(p => p.sheet_no == former.voucher_no);
                mstrow.is_quote = "0";
                this.Repository.Update(mstrow);
            }

            if (!String.IsNullOrEmpty(master.voucher_no))
            {
                mstrow = this.Repository.t_im_checkrecord_master.FirstOrDefault(p => p.sheet_no == master.voucher_no);
                mstrow.is_quote = "1";
                this.Repository.Update(mstrow);
            }
            // This commits the flag changes on the check records inside the before-save step.
            this.Repository.Save();
            master.sheet_amt = iSumMoney;
        }

        #region 保存

        protected override t_im_check_master CreateUpdateMaster(CRMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_im_check_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.check_no = dto.check_no;
            master.voucher_no = dto.voucher_no;
            master.oper_range = dto.oper_range;
            master.check_cls = dto.check_cls;
            // This keeps the first four characters of branchNo, so "000102" becomes "0001". A
            // branchNo shorter than four characters throws ArgumentOutOfRangeException.
            master.branch_flag = branchNo.Substring(0, 4);
            master.memo = dto.memo;
            master.time_stamp = dto.time_stamp;
            // Every master built here starts as not approved.
            master.approve_flag = ApproveFlag.NotApproved;

            return master;
        }

        /// <summary>
        /// This copies back values set during saving, including the sheet_amt total from
        /// BeforeNewSave and the print count.
        /// </summary>
        protected override void DealNewReturnMasterDTO(CRMasterDTO mstDTO, t_im_check_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;

            //供打印用的数据
            mstDTO.print_num = master.print_num;
        }

        #endregion


        /// <summary>
        /// These are the master columns offered for update writes. sheet_amt is included so the
        /// total recalculated in BeforeUpdateSave is stored.
        /// </summary>
        protected override List<Expression<Func<t_im_check_master, object>>> GetMasterUpdateProperties()
        {
            var properties = new List<Expression<Func<t_im_check_master, object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.work_date);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.oper_range);
            properties.Add(e => e.check_cls);
            properties.Add(e => e.voucher_no);


            return properties;
        }

        /// <summary>
        /// These are the detail columns for update writes, including real_qty and sale_price, which
        /// feed the sheet total.
        /// </summary>
        protected override List<Expression<Func<t_im_check_detail, object>>> GetDetailUpdateProperties()
        {
            var properties = new List<Expression<Func<t_im_check_detail, object>>>();
            properties.Add(e => e.row_id);
            properties.Add(e => e.item_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.real_qty);
            properties.Add(e => e.sale_price);
            properties.Add(e => e.item_barcode);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.in_price);
            properties.Add(e => e.stock_qty);

            return properties;
        }

        /// <summary>
        /// The steps run in order: combine, optional auto-process, then base. The first failure
        /// returns false with err set and skips the steps after it.
        /// </summary>
        protected override bool AfterNewSave(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err)) return false;
            // Any setting value other than "1" skips auto-processing.
            if (base.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (!AutoProcessToComponent(master, details,  ref err)) return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// This uses the same chain as a new save, so edited sheets are combined and auto-processed
        /// again using the full detail list.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_check_master master, List<t_im_check_detail> details, List<t_im_check_detail> addedDetails, List<t_im_check_detail> deletedDetails, List<t_im_check_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err)) return false;
            if (base.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err)) return false;
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
    }
}
