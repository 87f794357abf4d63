/*
 * Customizes the save and approve hooks of a purchase sheet service whose approved masters carry
 * trans_no "PI". The system setting "pi_approve_combitem" decides when combined items are
 * converted. When the setting is anything but "1", the conversion runs after each new or updated
 * save. When it is "1", the conversion runs during approval instead. Before approving, the service
 * drops detail rows with no quantity, saves that removal, rebuilds drifting row amounts and checks
 * their sum against the stored master amount. Only then does it defer to the base approval.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService

    {

        /// <summary>
        /// The base class reads this list; each lambda names one t_pm_sheet_detail column that an
        /// update save may write.
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            //判断哪些详细字段可更新
            return new List<Expression<Func<t_pm_sheet_detail, object>>>
            {
                e => e.item_no, 
                e => e.large_qty, 
                e => e.memo, 
                e => e.order_qty, 
                e => e.orgi_price, 
                e => e.produce_date, 
                e => e.real_qty, 
                e => e.row_id, 
                e => e.sale_price,
                e => e.send_qty, 
                e => e.sheet_no,
                e => e.sub_amt, 
                e => e.tax,
                e => e.valid_price,
                e => e.valid_date,
                e => e.produce_date,
                e => e.item_barcode

            };
        }
        /// <summary>
        /// A false result from the conversion stops the hook before the base AfterNewSave runs, and
        /// err carries the reason.
        /// </summary>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // The default "0" applies when the setting is absent, so conversion on save is the
            // default.
            string value = _sysSrv.GetSystemValByVarId("pi_approve_combitem", "0", true);
            bool cancelSaveCombitem = value == "1";
            if (!cancelSaveCombitem )
            {
                if (!CombineStaToComponent(master, details, ref err))
                    return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }
        /// <summary>
        /// Uses the same setting test as AfterNewSave, so a sheet saved as new and later updated is
        /// handled the same way.
        /// </summary>
        protected override bool AfterUpdateSave(t_pm_sheet_master master,
        List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails,
        List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails,
        string operId, string branchNo, ref string err)
        {
            string value = _sysSrv.GetSystemValByVarId("pi_approve_combitem", "0", true);
            bool cancelSaveCombitem = value == "1";
            if (!cancelSaveCombitem)
            {
                if (!CombineStaToComponent(master, details, ref err))
                    return false;
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Looks up which detail items are flagged combine_sta "1" and, if any are, runs
        /// dbo.pr_pm_combitem once for the whole sheet. Items A and B give the notice "商品【A,B】…" in
        /// msg. msg is overwritten even though the method still returns true. With no flagged
        /// items, msg is untouched and no procedure runs.
        /// </summary>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string msg)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            var queryCombine = from i in Repository.t_bd_item_info
                               where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                               select i.item_no;
            var combineLst = queryCombine.ToList();
            if (combineLst != null && combineLst.Count > 0)
            {

                string strCombine = string.Join(",", combineLst.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品入库!", strCombine);
                var parms = new SqlParameter[] {
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20)
                };
                // The parameter is declared VarChar(20), so the sheet number is trimmed before it
                // is sent.
                parms[0].Value= master.sheet_no.Trim();
                var rtn1 = Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no",parms);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Builds a fresh master holding the header fields copied from dto plus the approval stamp:
        /// approving operator, current time, Approved flag and "PI". A null dto yields null.
        /// </summary>
        protected override Entity.t_pm_sheet_master CreateApproveMaster(PIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var retMaster = new t_pm_sheet_master();
            retMaster.sheet_no = dto.sheet_no;
            retMaster.branch_no = dto.branch_no;
            retMaster.voucher_no = dto.voucher_no;
            retMaster.supcust_no = dto.sup_no;
            retMaster.pay_date = dto.pay_date;
            retMaster.order_man = dto.order_man;
            retMaster.time_stamp = dto.time_stamp;
            retMaster.confirm_man = operId;
            retMaster.work_date = DateTime.Now;
            retMaster.approve_flag = ApproveFlag.Approved;
            retMaster.trans_no = "PI";
            return retMaster;
        }


        /// <summary>
        /// Approval writes just these three master columns.
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_pm_sheet_master, object>>> {
                e => e.approve_flag,
                e => e.confirm_man, 
                 e => e.work_date
                     
            };
        }

        /// <summary>
        /// The whole check runs inside a try, so any exception becomes a false result with its
        /// message in err.
        /// </summary>
        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details,
            string operId, string branchNo, ref string err)
        {
            try
            {

                // Picks rows where both quantities equal zero. A null real_qty does not match,
                // because a lifted comparison of null with 0 is false.
                var shareList = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if (shareList != null && shareList.Count > 0)
                {//单据转入,手工新增,残缺单据的状态为未完成,需要将这些数据去掉,并保存
                    foreach (var s in shareList)
                    {
                        details.Remove(s);
                    }
                    // If every row was incomplete, nothing is left to approve, so approval fails.
                    if (details.Count < 1)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    //保存脏数据,即未保存的新增和修改项,和删除项
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, shareList, ref err, null))
                    {
                        return false;
                    }
                    // The removed rows go in the deleted-details position, so the database drops
                    // them before the amount check.
                    if (!SaveUpdate(master, details, null, shareList, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // This is nullable, so one null sub_amt makes the running total null.
                decimal? total_amt = 0;
                decimal dif;
                decimal valid;
                foreach (t_pm_sheet_detail detail in details)
                {
                    if (detail.valid_price > 0)
                    {
                        // Rebuild sub_amt only when it drifts beyond real_qty * 0.00005 from
                        // valid_price * real_qty. For example, price 2.5 and qty 3 give 7.5 and a
                        // tolerance of 0.00015, so a stored 7.4 becomes 7.5000.
                        dif = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                        valid = detail.real_qty.GetValueOrDefault() * 0.00005m;
                        if (Math.Abs(dif) > valid)
                        {
                            detail.sub_amt = decimal.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                        }
                    }
                    total_amt = total_amt + detail.sub_amt;
                }
                // Compares against the master as stored in the database, not the master passed in.
                var head = Repository.t_pm_sheet_master.Where(t => t.sheet_no == master.sheet_no).FirstOrDefault();

                // Allows at most 0.01 of difference: a stored 100.00 against a total of 100.02
                // fails. A null total makes .Value throw, which the catch reports through err.
                if (head != null && Math.Abs((head.sheet_amt - total_amt).Value) > (decimal).01)
                {
                    err = "单据金额" + head.sheet_amt + "与明细列表汇总金额" + total_amt + "不相等，请尝试重新保存！";
                    return false;
                }
                //审核是否转换捆绑组合物

                string cancelSaveCombitem= _sysSrv.GetSystemValByVarId("pi_approve_combitem", "0", true);
                // This is the reverse of the save hooks. With "1", combined items are converted
                // here at approval.
                bool value = cancelSaveCombitem == "1";
                if (value)
                {
                    if (!CombineStaToComponent(master, details, ref err))
                        return false ;
                }
              // Reached only after cleanup, amount check and any conversion have succeeded.
              return   base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any failure, including database errors, is turned into a false result with err
                // holding the exception message.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        public override List<t_pm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Matches sheet_no by exact equality, without trimming.
            return Repository.t_pm_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList<t_pm_sheet_detail>();
        }

        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var result = base.GenerateItemDetailsExportFileName(sheetNo);
            // The base file name gets the "采购收货" prefix.
            result = "采购收货" + result;
            return result;
        }

    }
}
