/*
 * Supplies the IO sheet's overrides of the base sheet service: building master and detail entities
 * from DTOs for new, updated and approved sheets, recomputing line amounts before an update,
 * naming the columns an update may touch, and copying saved values back into the DTO returned to
 * the caller. New sheets get a number from the sheet-number service and start unapproved, while
 * the approve path marks the master approved with the approver and the current time. A private
 * routine also finds bundle items among the details and, inside a transaction, runs a stored
 * procedure on the sheet, reporting any failure through the err argument.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService
    {
        private IIOSetting _ioSetSrv = null;
        private ISheetNoService _sheetNoSrv = null;
        /// <summary>
        /// Hands the base class a new IOValidator and creates the settings and sheet-number
        /// services that the methods below use; CreateNewMaster needs _sheetNoSrv.
        /// </summary>
        public IOAppService()
            : base(new IOValidator())
        {
            this._ioSetSrv = new IOSetting();
            this._sheetNoSrv = new SheetNoService();
        }

        protected virtual IIOValidator Validator
        {
            // The cast throws InvalidCastException if the validator held by the base does not
            // implement IIOValidator.
            get { return (IIOValidator)this.SheetValidator; }
        }

        #region 保存


        /// <summary>
        /// Rebuilds sub_amt as price times quantity before the base update runs, so stored line
        /// amounts follow the saved price and quantity rather than any amount sent by the client.
        /// </summary>
        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists are swapped for empty ones, so the loops below and the
            // base call receive empty lists instead of null; deletedDetails is passed on as given.
            if (addedDetails == null)
            {
                addedDetails = new List<t_im_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_im_sheet_detail>();
            }
            foreach (var detail in details)
            {
                // Missing values count as zero: valid_price 2.5 and real_qty 4 give 10, and a null
                // price gives 0 whatever the quantity.
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            foreach (var detail in addedDetails)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            foreach (var detail in updatedDetails)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }

            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        #endregion

        #region Others

        #region 新增Master和Details

        /// <summary>
        /// Returns null for a null DTO; otherwise copies the header fields and fills in the values
        /// the client does not choose: number, operator, flags and transaction code.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(IOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            var sheetMaster = new t_im_sheet_master();
            sheetMaster.branch_no = dto.branch_no;
            sheetMaster.order_man = dto.order_man;
            sheetMaster.memo = dto.memo;
            sheetMaster.supcust_no = dto.sup_no;
            sheetMaster.d_branch_no = dto.d_branch_no;
            sheetMaster.oper_date = dto.oper_date;
            sheetMaster.oper_id = operId;
            sheetMaster.time_stamp = dto.time_stamp;
            sheetMaster.voucher_no = dto.voucher_no;
            // The sheet number comes from the sheet-number service for the "IO" type and the
            // caller's branch, so it is assigned here rather than taken from the DTO.
            sheetMaster.sheet_no = _sheetNoSrv.GetSheetNo("IO", branchNo);
            // branch_flag records the operator's branch, which can differ from dto.branch_no, the
            // branch the sheet is for.
            sheetMaster.branch_flag = branchNo;
            sheetMaster.approve_flag = ApproveFlag.NotApproved;
            sheetMaster.order_status = OrderStatus.Not;
            sheetMaster.db_no = "+";
            sheetMaster.trans_no = "IO";

            return sheetMaster;
        }

        /// <summary>
        /// Unlike CreateNewMaster this neither checks for a null DTO nor sets oper_id or oper_date,
        /// and it keeps the sheet number the client sent. It also resets the approve flag and order
        /// status to their not-approved and not-ordered values.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(IOMasterDTO dto, string operId, string branchNo)
        {
            var sheetMaster = new t_im_sheet_master();
            sheetMaster.sheet_no = dto.sheet_no;
            sheetMaster.branch_no = dto.branch_no;
            sheetMaster.d_branch_no = dto.d_branch_no;
            sheetMaster.voucher_no = dto.voucher_no;
            sheetMaster.memo = dto.memo;
            sheetMaster.supcust_no = dto.sup_no;
            sheetMaster.order_man = dto.order_man;
            sheetMaster.time_stamp = dto.time_stamp;
            sheetMaster.approve_flag = ApproveFlag.NotApproved;
            sheetMaster.order_status = OrderStatus.Not;
            return sheetMaster;
        }

        /// <summary>
        /// 处理新增返回
        /// </summary>
        /// <param name="mstDTO">主表DTO，从数据库返回的值赋值到此DTO，然后返回到前台显示</param>
        /// <param name="master">新增后的主表</param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(IOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The number generated in CreateNewMaster and the amount, print count and time stamp
            // of the saved master go back to the caller, so it can show the new sheet without
            // reading it again.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 处理修改返回
        /// </summary>
        /// <param name="mstDTO">主表DTO，从数据库返回的值赋值到此DTO，然后返回到前台显示</param>
        /// <param name="master">修改后的主表</param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(IOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The saving operator is returned as the modifier, and the new time stamp replaces the
            // old one the client sent.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// The DTO's price field becomes valid_price, the price BeforeUpdateSave multiplies by
        /// real_qty. sub_amt is copied from the DTO here, but on the update path it is recomputed
        /// before saving.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, IODetailDTO dto)
        {
            var sheetDetail = new t_im_sheet_detail();
            sheetDetail.flow_id = dto.flow_id;
            sheetDetail.row_id = dto.row_id;
            sheetDetail.item_no = dto.item_no;
            sheetDetail.large_qty = dto.large_qty;
            sheetDetail.sale_price = dto.sale_price;
            sheetDetail.memo = dto.memo;
            sheetDetail.real_qty = dto.real_qty;
            sheetDetail.sheet_no = sheetNo;
            sheetDetail.item_barcode = dto.item_barcode;         
            sheetDetail.produce_date = dto.produce_date;
            sheetDetail.sub_amt = dto.sub_amt;
            sheetDetail.tax = dto.tax;
            sheetDetail.valid_date = dto.valid_date;
            sheetDetail.valid_price = dto.price;
            return sheetDetail;
        }

        /// <summary>
        /// Names the master columns given as update properties. approve_flag, order_status and
        /// time_stamp, which CreateUpdateMaster sets, are not among them.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var propSetter = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>>();
            propSetter.Add(e => e.branch_no);
            propSetter.Add(e => e.memo);
            propSetter.Add(e => e.order_man);
            propSetter.Add(e => e.sheet_amt);
            propSetter.Add(e => e.supcust_no);
            propSetter.Add(e => e.pay_date);
            propSetter.Add(e => e.work_date);
            propSetter.Add(e => e.sheet_amt);
            propSetter.Add(e => e.voucher_no);
  
            propSetter.Add(e => e.sale_way);
            propSetter.Add(e => e.d_branch_no);

            return propSetter;
        }

        /// <summary>
        /// Names the detail columns given as update properties, including sub_amt together with
        /// valid_price and real_qty, the two values it is derived from.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var propSetter = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_detail, object>>>();
            propSetter.Add(e => e.item_no);
            propSetter.Add(e => e.large_qty);
            propSetter.Add(e => e.memo);
            propSetter.Add(e => e.order_qty);
            propSetter.Add(e => e.orgi_price);
            propSetter.Add(e => e.produce_date);
            propSetter.Add(e => e.real_qty);
            propSetter.Add(e => e.sale_price);
            propSetter.Add(e => e.sheet_no);
            propSetter.Add(e => e.sub_amt);
            propSetter.Add(e => e.valid_date);
            propSetter.Add(e => e.tax);
            propSetter.Add(e => e.item_barcode);
            propSetter.Add(e => e.valid_price);

            return propSetter;
        }

        #endregion

        #region 新增和更新之后的处理

        /// <summary>
        /// Delegates unchanged to the base implementation, returning its result and whatever it
        /// writes to err.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Delegates unchanged to the base implementation, returning its result and whatever it
        /// writes to err.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        #endregion

        #region 生成成分商品
        /// <summary>
        /// Looks up the detail items flagged with combine_sta "1" and, only when at least one
        /// exists, runs pr_pm_combitem for the sheet inside its own transaction. It returns true
        /// when no such item exists or the procedure commits, and false after any exception, with
        /// err holding the message.
        /// </summary>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string err)
        {
            var itemNos = details.Select(c => c.item_no).ToList();
            var qurey = this.Repository.t_bd_item_info.Where(r => itemNos.Contains(r.item_no));
            // The filter runs in the database; only matching item rows are loaded.
            var items = qurey.Where(i => i.combine_sta == "1").ToList();

            if (items != null && items.Count > 0)
            {
                string errItems = "";
                foreach (var item in items)
                {
                    errItems += item.item_no + ",";
                }
                if (!string.IsNullOrEmpty(errItems))
                {
                    // err is written before the procedure runs, so even a successful call returns
                    // true with this message naming the bundle items.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品!", errItems.Trim(','));
                }

                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    try
                    {
                        var parameters = new System.Data.SqlClient.SqlParameter[]
                            {
				                new System.Data.SqlClient.SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20)
			                };
                        // Trim removes padding around the sheet number, which must fit the
                        // 20-character VarChar parameter.
                        parameters[0].Value = master.sheet_no.Trim();

                        var flag = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", parameters);

                        trans.Commit();

                        return true;
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        // An error raised inside pr_pm_combitem with state 1 gets a prompt
                        // appended asking the user to set the missing data and save again; every
                        // other SQL error passes its message through unchanged.
                        if (ex.Procedure.Equals("pr_pm_combitem") && ex.State == 1)
                        {
                            err = ex.Message + "请设置后重新保存!";
                            //此处必须回滚，否则会把当前操作相关的一些东西锁死，导致下次操作报锁错误
                            trans.Rollback();

                            return false;
                        }
                        err = ex.Message;
                        //此处必须回滚，否则会把当前操作相关的一些东西锁死，导致下次操作报锁错误
                        trans.Rollback();
                        return false;
                    }
                    catch (Exception ex)
                    {
                        err = ex.Message;
                        //此处必须回滚，否则会把当前操作相关的一些东西锁死，导致下次操作报锁错误
                        trans.Rollback();
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

        #endregion

        #region 审核新增Master


        /// <summary>
        /// Returns null for a null DTO. Otherwise the master is built for approval, recording
        /// operId as the confirmer and server-local DateTime.Now as the work date, with the
        /// approved flag set.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(IOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            var sheetMaster = new t_im_sheet_master();
            sheetMaster.sheet_no = dto.sheet_no;
            sheetMaster.branch_no = dto.branch_no;
            sheetMaster.d_branch_no = dto.d_branch_no;
            sheetMaster.voucher_no = dto.voucher_no;
            sheetMaster.supcust_no = dto.sup_no;
            sheetMaster.order_man = dto.order_man;
            sheetMaster.time_stamp = dto.time_stamp;
            sheetMaster.confirm_man = operId;
            sheetMaster.work_date = System.DateTime.Now;
            sheetMaster.approve_flag = ApproveFlag.Approved;

            return sheetMaster;
        }

        #endregion
    }
}
