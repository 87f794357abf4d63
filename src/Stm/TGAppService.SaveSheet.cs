/*
 * Fills in the return-goods sheet hooks of an application service whose base class drives saving,
 * approval and DTO return. The "TG" master entity is built from the DTO, with a sheet number from
 * _sheetNoSrv. The master's sheet_amt is set before insert or update by summing the sub_amt of
 * details whose db_no is "-". Approval builds a sparse master entity that carries the approval
 * fields. The two property lists name the columns the base class writes when a sheet is updated.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using System.Linq.Expressions;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using Gma.QrCodeNet.Encoding.Windows.Render;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain;
using Gma.QrCodeNet.Encoding;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class TGAppService
    {



        /// <summary>
        /// Sums sub_amt as it came from the DTO and does not recompute it, so a null sub_amt on a
        /// "-" detail makes the whole total null. For example, "-" details of 10 and 5 plus a
        /// detail with any other db_no give 15.
        /// </summary>
        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            //计算单据总金额          
            decimal? sumAmt = 0;
            foreach (var item in details)
            {
                if (item.db_no == "-")
                    sumAmt = sumAmt + item.sub_amt;
            }
            master.sheet_amt = sumAmt;
           
        }
        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Reassigning the parameters only affects this method, and it lets the loops below run
            // without null checks. The caller's lists stay null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_im_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_im_sheet_detail>();
            }
   
            decimal? sumAmt = 0;
            foreach (var item in details)
            {
                // Nulls count as 0, so price 2.5 and real_qty 4 give 10. Because each sub_amt is
                // non-null, the total here is never null, unlike in BeforeNewSave.
                item.sub_amt = (item.valid_price ?? 0) * (item.real_qty ?? 0);

                if (item.db_no =="-")
                    sumAmt = sumAmt + item.sub_amt;

            }
            // Added and updated rows get the same recomputed sub_amt but do not feed sumAmt. Only
            // details is summed.
            foreach (var item in addedDetails)
            {
                item.sub_amt = (item.valid_price ?? 0) * (item.real_qty ?? 0);
            }

            foreach (var item in updatedDetails)
            {
                item.sub_amt = (item.valid_price ?? 0) * (item.real_qty ?? 0);
            }
            master.sheet_amt = sumAmt;
        }

        //以下MASTER 
        /// <summary>
        /// 根据传入的值创建Master对象实例(用于新增单据)
        /// </summary>
        /// <param name="dto">主表DTO</param>
        /// <returns>返回主表entity实例</returns>
        protected override t_im_sheet_master CreateNewMaster(TGMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            // The master's sheet_amt is not set here. It gets its value from BeforeNewSave.
            t_im_sheet_master m = new t_im_sheet_master();
            m.branch_no = dto.branch_no;
            m.order_man = dto.order_man;
            m.memo = dto.memo;
            m.supcust_no = dto.sup_no;
            m.oper_date = dto.oper_date;
            m.oper_id = operId;
            m.time_stamp = dto.time_stamp;
            // The sheet number is drawn with the operator's branchNo, which is also stored in
            // branch_flag, while branch_no comes from the DTO.
            m.sheet_no = _sheetNoSrv.GetSheetNo("TG", branchNo);
            m.branch_flag = branchNo;
            m.approve_flag = ApproveFlag.NotApproved;
            m.order_status = OrderStatus.Not;
            m.db_no = dto.db_no;
            m.reason_no = dto.reason_no;  
            m.trans_no= "TG";

            return m;
        }


        protected override void DealNewReturnMasterDTO(TGMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;

            // Copies sheet_amt and print_num as they stand on the master entity passed in.
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }


        protected override t_im_sheet_master CreateApproveMaster(TGMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
        
            // Only key, party and approval fields are filled. All other columns are left at their
            // defaults on this entity.
            t_im_sheet_master m = new t_im_sheet_master();
            m.sheet_no = dto.sheet_no;
            m.branch_no = dto.branch_no;
            m.d_branch_no = dto.d_branch_no;
            m.voucher_no = dto.voucher_no;
            m.db_no = dto.db_no;
            m.supcust_no = dto.sup_no;
            m.order_man = dto.order_man;
            m.time_stamp = dto.time_stamp;
            m.confirm_man = operId;
            // Uses the server's local clock, not a value from the client.
            m.work_date = DateTime.Now;
            m.approve_flag = ApproveFlag.Approved;
            return m;
        }

        protected override void DealApproveReturnMasterDTO(TGMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;          
            mstDTO.isApproved = true;
        }
      
        //以下detail
        /// <summary>
        /// 根据传入的值创建Detail对象实例
        /// </summary>
        /// <param name="dto">明细DTO</param>
        /// <returns>返回明细Entity实例</returns>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, TGDetailDTO dto)
        {
            // There is no null check on dto here, unlike the master builders, so a null dto
            // throws.
            t_im_sheet_detail d = new t_im_sheet_detail();
            d.flow_id = dto.flow_id;
            d.row_id = dto.row_id;
            d.item_no = dto.item_no;
            d.large_qty = dto.large_qty;
            d.sale_price = dto.sale_price;
            d.memo = dto.memo;
            d.real_qty = dto.real_qty;
            d.sheet_no = sheetNo;
            d.item_barcode = dto.item_barcode;
            d.produce_date = dto.produce_date;
            // The client-supplied sub_amt is kept as is. On a new save, BeforeNewSave totals these
            // values unchanged.
            d.sub_amt = dto.sub_amt;
            d.tax = dto.tax;
            d.valid_date = dto.valid_date;
            // The DTO's price is stored as valid_price, which the update path multiplies by
            // real_qty.
            d.valid_price = dto.price;
            d.db_no = dto.db_no;
            return d;
        }

        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Columns missing from this list, such as sheet_no, oper_id and approve_flag, are not
            // part of what an update writes.
            var list = new List<Expression<Func<t_im_sheet_master, object>>>();
            list.Add(e => e.branch_no);
            list.Add(e => e.memo);
            list.Add(e => e.db_no);
            list.Add(e => e.order_man);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.supcust_no);
            list.Add(e => e.pay_date);
            list.Add(e => e.work_date);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.reason_no);
            list.Add(e => e.sale_way);
            return list;
        }

        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // flow_id and row_id are not in this list, so an update does not write them.
            var list = new List<Expression<Func<t_im_sheet_detail, object>>>();
            list.Add(e => e.item_no);
            list.Add(e => e.large_qty);
            list.Add(e => e.memo);
         
            list.Add(e => e.order_qty);
         
            list.Add(e => e.orgi_price);
          
            list.Add(e => e.produce_date);
            list.Add(e => e.real_qty);
            list.Add(e => e.sale_price);
            list.Add(e => e.sheet_no);
            list.Add(e => e.sub_amt);

            list.Add(e => e.valid_date);
            list.Add(e => e.tax);
            list.Add(e => e.item_barcode);
            list.Add(e => e.valid_price);

            list.Add(e => e.db_no);
            return list;
        }
   
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds nothing of its own. The result and err come from the base implementation.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {           
            // Delegates to the base class with the same lists. err is passed by reference so the
            // base can report a failure message.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
    }
}
