/*
 * Hooks purchase-sheet rules into the base sheet save and approve pipeline for t_pm_sheet_master
 * and t_pm_sheet_detail. The property lists name the columns handed to the base class for detail
 * updates, approval and stopping. After a new or updated save, and again before approval, any
 * detail item whose item_info.combine_sta is "1" makes the stored procedure pr_pm_combitem run for
 * the sheet. Before approval, rows with zero real and send quantities are removed and saved, line
 * amounts are rechecked, and their sum must match the stored sheet amount.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService

    {
        /// <summary>
        /// Names the detail columns handed to the base class for update saves.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>>>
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
                e => e.valid_price
            };
        }

        /// <summary>
        /// The bundle conversion runs first; a false result skips the base after-save step.
        /// </summary>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// The added, deleted and updated lists go only to the base step; the conversion looks at
        /// the full details list.
        /// </summary>
        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails,
            List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 如果item_info.combine_sta是1，需要将该商品转换成成分商品
        /// </summary>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string msg)
        {
            // Duplicate item numbers do no harm, since the list is only used in Contains.
            var itemNos = details.Select(e => e.item_no).ToList();
            var combineItemNos = Repository.t_bd_item_info
                                     .Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no))
                                     .Select(i => i.item_no);
            // ToList never returns null, so the check reduces to the count.
            List<string> comboItemList = combineItemNos.ToList();
            if (comboItemList != null && comboItemList.Count > 0)
            {
                // For items A01 and B02 the message reads 商品【A01,B02】..., and msg is set even
                // though the method then returns true.
                string comboItemNos = string.Join(",", comboItemList.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品!", comboItemNos);
                var param = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20){ Value = master.sheet_no.Trim()},
                };
                // The procedure works on the sheet in the database; the in-memory details list is
                // left unchanged here.
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", param);
            }
            // Returns true on every path, so failures can only arrive as exceptions.
            return true;
        }


        /// <summary>
        /// Fills the DTO after approval; the cast writes time_stamp through the BaseSheetMasterDTO
        /// type.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(POMasterDTO mstDTO, t_pm_sheet_master master, string operId, 
            string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            ((BaseSheetMasterDTO)mstDTO).time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Names the master columns handed to the base class on approval.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //将实收数量和补货数量为0的明细删除
                var sTmp = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                // Rows whose real_qty or send_qty is null do not match the filter and are kept.
                if (sTmp != null && sTmp.Count > 0)
                {
                    foreach (var i in sTmp)
                    {
                        details.Remove(i);
                    }
                    // If every row was removed, approval stops with an error instead of saving an
                    // empty sheet.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The removed rows are passed as the deleted list, validated, then saved
                    // before the amount checks run.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, sTmp, ref err, null))
                    {
                        return false; 
                    }
                    var ifSuccess = this.SaveUpdate(master, details, null, sTmp, null, operId, branchNo, ref err);
                    if (!ifSuccess)
                    {
                        return false;
                    }
                }
                //进货金额校验：金额重算
                //由于前端在validate时只根据old data做了判断，此处保存前需要再次确认单据金额与明细列表汇总金额是否相等
                decimal? sheetAmt = 0;
                foreach (var detail in details)
                {
                    // A null or non-positive valid_price skips the check, keeping sub_amt as
                    // entered.
                    if (detail.valid_price > 0)
                    {
                        var diff = (detail.sub_amt ?? 0) - (detail.valid_price ?? 0) * (detail.real_qty ?? 0);
                        // Tolerance grows with quantity: price 2.5 and qty 4 give 0.0002, so
                        // sub_amt 10.0001 is kept, while 10.01 is rounded back to 10.0000.
                        var min = 0.00005M * (detail.real_qty ?? 0);
                        if (Math.Abs(diff) > min)
                        {
                            detail.sub_amt = Math.Round((detail.valid_price ?? 0) * (detail.real_qty ?? 0), 4, MidpointRounding.AwayFromZero);
                        }
                    }
                    sheetAmt += detail.sub_amt;
                }

                // Compares against the amount stored in the database, not the master passed in.
                var msTmp = Repository.t_pm_sheet_master
                                     .FirstOrDefault(t => t.sheet_no == master.sheet_no);
                if (msTmp != null)
                {
                    // Differences up to 0.01 pass: stored 100.00 against a sum of 100.005 is
                    // accepted; a null amount makes the cast throw, which the catch below turns
                    // into err.
                    if (Math.Abs((decimal)msTmp.sheet_amt - (decimal)sheetAmt) > 0.01m)
                    {
                        err = string.Format("单据金额{0}与明细列表汇总金额{1}不相等，请尝试重新保存！", 
                            msTmp.sheet_amt, sheetAmt);
                        return false;
                    }
                }
                //如果存在需要捆绑转换的商品，则转换成成分商品
                if (!CombineStaToComponent(master, details, ref err))
                {
                    return false;
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception e)
            {
                // Any exception, including from the save or the procedure, becomes the error text
                // and a false result.
                err = e.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }


        /// <summary>
        /// Names the master columns handed to the base class when a sheet is stopped.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterStopProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>
            {
                e => e.order_status,
                e => e.modified_date,
                e => e.modified_id
            };
        }


    }
}
