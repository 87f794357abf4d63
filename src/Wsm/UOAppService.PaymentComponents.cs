/*
 * Settles the money side of an approved wholesale sheet, and hands bundled or auto-processed items
 * on its lines to stored procedures. The two private settlement methods each build receipt/payment
 * detail lines against the wholesale sheet. Then, in one database transaction, they insert the
 * receipt/payment master and its lines, mark the master approved and add to the sheet's paid
 * amount. They report that amount through payMoney, or the exception message through err. The RC
 * variant first offsets the party's open RC flows in flow_id order; the other adds only the
 * sheet's own line. The public methods find sheet items with a given combine_sta flag and, if any
 * exist, run a stored procedure keyed by the trimmed sheet number, leaving a notice in err while
 * still returning true.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        #region 私有方法
        /// <summary>
        /// 根据状态、支出方是客户、金额非零的条件来生成收款单的资金流水
        /// </summary>
        private bool PayMoneyAfterApproveByRC(t_wm_sheet_master mst, t_fm_recpay_master pmst, ref string err, ref decimal payMoney)
        {
            // Open balances are the RC flows of the same supcust_no that are not fully settled.
            // amt is already_amt minus should_amt, so it is positive only where more was settled
            // than was due. Because this is a query, each Any, Count or foreach below runs it
            // again.
            var tmp = Repository.t_fm_recpay_flow.Where(r => r.trans_no == "RC").Where(rcs =>
                rcs.supcust_no == mst.supcust_no && rcs.should_amt != rcs.already_amt
            ).OrderBy(rcs => rcs.flow_id)
            .Select(rcs => new { rcs.voucher_no, amt = -(rcs.should_amt - rcs.already_amt) });
            // With no open RC flow, nothing is written and false is returned; err and payMoney
            // stay unchanged.
            if (tmp.Any())
            {
                var details = new List<t_fm_recpay_detail>();
                // rest_amt is the part of the receipt still to be spread over the open flows.
                var rest_amt = pmst.sheet_amt;//默认金额

                if (tmp.Count() > 1)
                {
                    foreach (var it in tmp)
                    {
                        var a = it;
                        //生成收款单明细
                        var detail = new t_fm_recpay_detail
                        {
                            sheet_no = pmst.sheet_no,
                            voucher_no = a.voucher_no,
                            discount = 1,
                            chr_selected = "1",
                            coin_no = "RMB"
                        };
                        // Worked example: rest_amt 100 with balances 70 then 40. The first flow
                        // gets a line of -70 and rest_amt drops to 30. The second gets a line of
                        // -30, which ends the loop because 30 <= 40.
                        if (rest_amt <= a.amt)
                        {
                            detail.sheet_amt = -rest_amt;
                            detail.sheet_amt_native = -rest_amt;
                            details.Add(detail);
                            break;
                        }
                        // Once rest_amt reaches zero or below, the remaining flows get no line.
                        if (rest_amt > 0)
                        {
                            detail.sheet_amt = -a.amt;
                            detail.sheet_amt_native = -a.amt;
                            rest_amt -= a.amt;
                            details.Add(detail);
                        }
                        else
                            break;
                    }
                }
                else if (tmp.Count() == 1)
                {
                    // A single flow follows the same rule without the loop: its line takes the
                    // smaller of rest_amt and the balance, negated.
                    var a = tmp.First();
                    //生成收款单明细
                    var detail = new t_fm_recpay_detail
                    {
                        sheet_no = pmst.sheet_no,
                        voucher_no = a.voucher_no,
                        discount = 1,
                        chr_selected = "1",
                        coin_no = "RMB"
                    };
                    if (rest_amt <= a.amt)
                    {
                        detail.sheet_amt = -rest_amt;
                        detail.sheet_amt_native = -rest_amt;
                        details.Add(detail);
                    }
                    else
                    {
                        detail.sheet_amt = -a.amt;
                        detail.sheet_amt_native = -a.amt;
                        details.Add(detail);
                    }
                }
                // The last line ties the receipt to the wholesale sheet itself at the full receipt
                // amount, carrying the sheet's dis_amt as other_amt.
                decimal? other_amt = 0;
                //添加生成方式为调整抹零的发票
                var tmp_detail = new t_fm_recpay_detail
                {
                    sheet_no = pmst.sheet_no,
                    voucher_no = mst.sheet_no,
                    discount = 1,
                    chr_selected = "1",
                    sheet_amt = pmst.sheet_amt,
                    coin_no = "RMB",
                    sheet_amt_native = pmst.sheet_amt,
                    other_amt = mst.dis_amt
                };
                // other_amt keeps the receipt amount from before pmst.sheet_amt is overwritten
                // below; this value goes onto mst.paid_amt and payMoney.
                other_amt = tmp_detail.sheet_amt;
                details.Add(tmp_detail);
                // The master insert, the detail inserts and the paid-amount update commit or roll
                // back together.
                var transaction = Repository.Database.BeginTransaction();
                try
                {
                    // The master's amount becomes the net of all lines. In the example above, -70
                    // and -30 plus the sheet line of 100 give 0.
                    pmst.sheet_amt = details.Sum(v => v.sheet_amt_native);
                    Repository.Add(pmst);
                    foreach (var detail in details)
                    {
                        Repository.Add(detail);
                        // Each detail is saved as it is added; a failure partway is undone by the
                        // rollback in the catch.
                        Repository.Save();
                    }
                    // The approval fields are set after the inserts and are stored by the second
                    // Save.
                    pmst.approve_flag = "1";
                    pmst.confirm_man = pmst.oper_id;
                    pmst.work_date = DateTime.Now;
                    // A null paid_amt or other_amt counts as zero.
                    mst.paid_amt = (mst.paid_amt ?? 0) + (other_amt ?? 0);
                    Repository.Save();
                    transaction.Commit();
                    payMoney = other_amt.Value;
                    return true;
                }
                catch (System.Exception ex)
                {
                    // On any exception everything written in this transaction is rolled back, and
                    // only the message is passed back.
                    transaction.Rollback();
                    err = ex.Message;
                    return false;
                }
                finally
                {
                    if (transaction != null)
                        transaction.Dispose();
                }
            }
            return false;
        }


        /// <summary>
        /// 根据状态、支出方是门店、金额非零的条件来生成付款单的资金流水
        /// </summary>
        /// <param name="mst">批发业务单单据主体</param>
        /// <param name="pmst">收付款单单据主体</param>
        /// <param name="err">错误信息</param>
        private bool PayMoneyAfterApproveByRMB(t_wm_sheet_master mst, t_fm_recpay_master pmst, ref string err, ref decimal payMoney)
        {
            // The single line links the payment to the wholesale sheet at the full pmst.sheet_amt,
            // carrying the sheet's dis_amt as other_amt.
            var detail = new t_fm_recpay_detail
            {
                sheet_no = pmst.sheet_no,
                voucher_no = mst.sheet_no,
                discount = 1,
                chr_selected = "1",
                coin_no = "RMB"
            };
            detail.sheet_amt = pmst.sheet_amt;
            detail.sheet_amt_native = pmst.sheet_amt;
            detail.other_amt = mst.dis_amt;
            // The transaction pattern matches the RC variant, but pmst keeps its own amount
            // instead of a net of lines.
            var transaction = Repository.Database.BeginTransaction();
            try
            {
                Repository.Add(pmst);
                Repository.Add(detail);
                Repository.Save();
                pmst.approve_flag = "1";
                pmst.confirm_man = pmst.oper_id;
                pmst.work_date = DateTime.Now;
                // The payment amount is added to the sheet's paid amount, with nulls counted as
                // zero.
                mst.paid_amt = (mst.paid_amt ?? 0) + (pmst.sheet_amt ?? 0);
                Repository.Save();
                transaction.Commit();
                payMoney = pmst.sheet_amt.Value;
                return true;
            }
            catch (System.Exception ex)
            {
                transaction.Rollback();
                err = ex.Message;
                return false;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        
        #endregion

        
        #region 扩展

        /// <summary>
        /// 处理组合商品
        /// </summary>
        /// <param name="master">主单实体</param>
        /// <param name="details">明细集合</param>
        public bool CombineStaToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            // Duplicate item numbers do no harm, since the list only feeds the membership filter
            // below.
            var itemNos = details.Select(e => e.item_no).ToList();

            // Contains on the local list becomes an IN filter, so only items on this sheet with
            // combine_sta "1" come back.
            var combinelist = Repository.t_bd_item_info.Where(i =>
                i.combine_sta == "1" && itemNos.Contains(i.item_no))
                .Select(i => i.item_no);

            var combineItemNos = combinelist.ToList();
            if (combineItemNos != null && combineItemNos.Count > 0)
            {
                string tempstr = "";
                //可能有很多成分商品被组合商品包括，组合商品成分移库调整的时候向移库明细中插入成分商品记录
                foreach (var combineitemno in combineItemNos)
                {
                    // Builds a list such as "A,B,"; the trailing comma is trimmed when the message
                    // is formatted.
                    tempstr += combineitemno + ",";
                }

                if (!string.IsNullOrEmpty(tempstr))
                {
                    // For "SO" sheets no notice is set. For other sheets err carries a notice that
                    // the bundle items become components, yet the method still returns true.
                    if (master.trans_no != "SO")
                    {
                        err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品入库!", tempstr.Trim(','));
                    }
                }

                // Both parameters are VarChar(20); the second is passed empty.
                SqlParameter[] parameter = new SqlParameter[] { 
                    new SqlParameter ("@sheet_no",SqlDbType.VarChar,20), 
                    new SqlParameter ("@tempsheet_no",SqlDbType.VarChar,20)};

                parameter[0].Value = master.sheet_no.Trim();
                parameter[1].Value = string.Empty;
                // The returned row count is not checked, so a failing procedure shows up only as
                // an exception from this call.
                int result = Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no,@tempsheet_no", parameter);
                return true;
            }
            // With no bundle items on the sheet, the procedure is not called.
            return true;
        }

        /// <summary>
        /// 处理自动加工商品
        /// </summary>
        /// <param name="master">主单实体</param>
        /// <param name="details">明细集合</param>
        /// <param name="err">提示消息</param>
        public bool AutoProcessToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            // Same flow as CombineStaToComponent, but for items with combine_sta "P", and the
            // notice is set whatever the trans_no.
            var itemNos = details.Select(e => e.item_no).ToList();

            var combinelist = Repository.t_bd_item_info.Where(i =>
                i.combine_sta == "P" && itemNos.Contains(i.item_no))
                .Select(i => i.item_no);

            var combineItemNos = combinelist.ToList();
            if (combineItemNos != null && combineItemNos.Count > 0)
            {
                string tempstr = "";
                //可能有很多成分商品被组合商品包括，组合商品成分移库调整的时候向移库明细中插入成分商品记录
                foreach (var combineitemno in combineItemNos)
                {
                    tempstr += combineitemno + ",";
                }

                if (!string.IsNullOrEmpty(tempstr))
                {
                    // err carries a notice that these items will leave stock as components; it
                    // does not signal failure.
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品出库!", tempstr.Trim(','));
                }

                SqlParameter[] parameter = new SqlParameter[] { 
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20), 
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20)};
                parameter[0].Value = master.sheet_no.Trim();
                parameter[1].Value = "";

                // The auto-process procedure gets the same two parameters, and its row count is
                // likewise ignored.
                int result = Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_autoprocess_combitem @sheet_no,@tempsheet_no", parameter);
            }
            // Returns true whether or not any item matched.
            return true;
        }
        #endregion

    }
}
