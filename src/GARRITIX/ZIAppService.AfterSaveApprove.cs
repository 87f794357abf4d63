/*
 * Extends a sheet service's save, approve, detail-lookup and export hooks for t_zm sheets, running
 * its own checks before handing off to the base class. After a new or updated save, it looks up
 * which detail items are marked combine_sta "1" in item info and, if any are, runs
 * dbo.pr_zm_combitem once for the whole sheet. Before approval it drops rows whose real and send
 * quantities are both zero and saves that removal. It then corrects line amounts that drift from
 * valid_price times real_qty, and rejects approval when their total differs from the stored
 * sheet_amt by more than 0.01.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using Quartz;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZIAppService
    {

        /// <summary>
        /// Returns expression selectors naming the detail properties this override hands to the
        /// base class for update saves.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_zm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var list = new List<System.Linq.Expressions.Expression<Func<t_zm_sheet_detail, object>>>();
            list.Add(e => e.item_no);
            list.Add(e => e.large_qty);
            list.Add(e => e.memo);
            list.Add(e => e.orgi_price);
            list.Add(e => e.produce_date);
            list.Add(e => e.real_qty);
            list.Add(e => e.row_id);
            list.Add(e => e.sale_price);
            list.Add(e => e.send_qty);
            list.Add(e => e.sheet_no);
            list.Add(e => e.sub_amt);
            list.Add(e => e.tax);
            list.Add(e => e.valid_price);
            list.Add(e => e.valid_date);
            list.Add(e => e.produce_date);
            list.Add(e => e.item_barcode);
            return list;
        }

        protected override bool AfterNewSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // CombineStaToComponent returns true on every path shown, so the base hook runs unless
            // the query or procedure throws.
            if (!CombineStaToComponent(master, details, ref err))
                return false;
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, List<t_zm_sheet_detail> addedDetails, List<t_zm_sheet_detail> deletedDetails, List<t_zm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }


        /// <summary>
        /// 捆绑转换成分,修改商品库存
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_zm_sheet_master master, List<t_zm_sheet_detail> details, ref string msg)
        {

            // Duplicated item numbers are harmless here because Contains becomes a set-membership
            // test in the query.
            var itemNos = details.Select(e => e.item_no).ToList();


            var query = from i in this.Repository.t_bd_item_info//查询对应商品信息中是否有捆绑
                        where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                        select i.item_no;

            var comBitems = query.ToList();

             if (comBitems != null && comBitems.Count > 0)
            {
                string items = string.Join(",", comBitems.ToArray());
                // msg only carries a notice listing the items, for example "A,B"; the method still
                // reports success.
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品入库!", items);
                //执行捆绑转换成分处理
                SqlParameter[] pm = new SqlParameter[1]
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20)
                   
                };
                pm[0].Value = master.sheet_no.Trim();
                // One procedure call covers every bundled item on the sheet, and the affected-row
                // count it returns is not checked.
                int result = Repository.Database.ExecuteSqlCommand("exec dbo.pr_zm_combitem @sheet_no",pm);               
                return true;
            }
          
            return true; 
        }



        /// <summary>
        /// Limits the master fields written during approval to these three selectors.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_zm_sheet_master, object>>> GetMasterApproveProperties()
        {
            var list = new List<System.Linq.Expressions.Expression<Func<t_zm_sheet_master, object>>>();
            list.Add(e => e.approve_flag);
            list.Add(e => e.confirm_man);
            list.Add(e => e.work_date);
            return list;
        }

        protected override bool BeforeApprove(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // A row counts as empty only when both real_qty and send_qty are zero; a row with
                // either quantity nonzero is kept.
                var zeroAmtDetails = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if(zeroAmtDetails!=null&&zeroAmtDetails.Count>0){
                    foreach(var d in zeroAmtDetails){
                        // Removal edits the caller's list, so the amount check and
                        // base.BeforeApprove see only the remaining rows.
                        details.Remove(d);
                    }
                    if(details.Count<=0){
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The removed rows are passed along so validation and the save can delete them
                    // in storage, not just from memory.
                    if(!this.SheetValidator.ValidateBeforeUpdateSave(master,details,null,null,zeroAmtDetails,ref err))
                    {
                        return false; 
                    }   
                    if (!SaveUpdate(master, details, null, zeroAmtDetails, null, operId, branchNo, ref err))
                        return false;  
                }
                // subAmt is nullable, so a detail with a null sub_amt makes the total null and the
                // .Value below throws, which the catch turns into err.
                decimal? subAmt = 0;
                foreach(var detail in details){
                    // Lines without a positive valid_price keep their sub_amt unchanged but still
                    // add to the total.
                    if(detail.valid_price>0){
                        decimal const_Temp = detail.sub_amt.GetValueOrDefault() - detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
                        // Tolerance grows with quantity: for real_qty 3 it is 0.00015, so a
                        // sub_amt off by 0.0002 is recomputed.
                        decimal jzc = detail.real_qty.GetValueOrDefault() * (decimal)0.00005;
                        if (Math.Abs(const_Temp) > jzc)
                        {
                            // For a price of 1.2345 and 3 units this gives 3.7035.
                            detail.sub_amt = decimal.Round(detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                        }
                    }
                    subAmt = subAmt+(detail.sub_amt);
                }
                // Compares against the master as stored, not the passed-in object, so an unsaved
                // sheet_amt change cannot mask a mismatch.
                var t = this.Repository.t_zm_sheet_master.Where(m => m.sheet_no == master.sheet_no).FirstOrDefault();
                // For a stored 100.00 and a line total of 99.995 the gap is 0.005 and approval
                // continues; a gap of 0.02 fails.
                if(t!=null&&(Math.Abs((t.sheet_amt - subAmt).Value) > (decimal)0.01))
                {    err = "单据金额"+t.sheet_amt+"与明细列表汇总金额"+subAmt+"不相等，请尝试重新保存！";
                    return false;
                }
                    return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }catch(Exception e){
                // Any exception becomes a failed check with its message, rather than propagating
                // to the caller.
                err = e.Message;
                return false;
            }
        }



        protected override bool AfterApprove(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }


        public override List<t_zm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Matches sheet_no exactly, with no trimming, unlike the procedure parameter above.
            return this.Repository.t_zm_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        #region 导出

        /// <summary>
        ///重写上级方法
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var result = base.GenerateItemDetailsExportFileName(sheetNo);
            // The base file name gets a fixed prefix; for example "X.xls" from the base becomes
            // "直配收货X.xls".
            result = "直配收货" + result;
            return result;
        }


        #endregion

    }
}
