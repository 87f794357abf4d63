/*
 * Offsets a payment document against the same partner's open RC flow balances and records the
 * payment on an outbound sheet. It also sends outbound sheets that hold bundled or auto-processed
 * items to stored procedures. PayMoneyAfterApproveByRC reads unsettled flow rows and builds offset
 * detail lines plus one line for the outbound sheet. It then saves the payment header, the details
 * and the sheet's paid amount in one transaction. The two component methods share one pattern:
 * find matching item numbers in the item master, set a notice in err, then run a procedure keyed
 * only by the trimmed sheet number.
 */
using System;
using System.Web.UI;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data;

using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService
    {
        #region 审核后付款
        /// <summary>
        /// 根据结销审核 -- 付款方式：先以为财 -> 到出库单
        /// </summary>
        /// <param name="mst">正在操作的出库单</param>
        /// <param name="pmst">要付款的单据</param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool PayMoneyAfterApproveByRC(t_wm_sheet_master mst, t_fm_recpay_master pmst, ref string err, ref decimal payMoney)
        {
            // Open RC rows for the same supcust_no, oldest flow_id first; amt is already_amt minus
            // should_amt, the remaining balance with its sign flipped. The query is deferred, so
            // Any, Count and the loop each run it against the database again.
            var rcs = (from r in this.Repository.t_fm_recpay_flow where r.trans_no == "RC" && r.supcust_no == mst.supcust_no && r.should_amt != r.already_amt orderby r.flow_id select new { voucher_no = r.voucher_no, amt = -(r.should_amt - r.already_amt) });

            // With no open RC rows nothing is written, and false is returned with err left
            // unchanged.
            if (rcs.Any())
            {
                List<t_fm_recpay_detail> dels = new List<t_fm_recpay_detail>();

                // amt is the part of the payment still to be offset; it starts at the full payment
                // and shrinks as each row is consumed.
                decimal? amt = pmst.sheet_amt;

                t_fm_recpay_detail detail;
                if (rcs.Count() > 1)
                {
                    // Rows are consumed in order until the payment is used up. Example: a payment
                    // of 100 against rows of 30, 50 and 40 gives lines of -30, -50 and -20, then
                    // stops with the 40 row only partly used.
                    foreach (var rc in rcs)
                    {
                        detail = new t_fm_recpay_detail() { sheet_no = pmst.sheet_no, voucher_no = rc.voucher_no, discount = 1, chr_selected = "1", coin_no = "RMB" };
                        if (amt <= rc.amt)
                        {
                            detail.sheet_amt = -amt;
                            detail.sheet_amt_native = -amt;
                            dels.Add(detail);
                            break;
                        }
                        else
                        {
                            // Reached only when the row is smaller than what remains; a remainder
                            // of zero or less ends the loop.
                            if (amt > 0)
                            {
                                detail.sheet_amt = -rc.amt;
                                detail.sheet_amt_native = -rc.amt;
                                amt = amt - rc.amt;
                                dels.Add(detail);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                else if (rcs.Count() == 1)
                {
                    var rc = rcs.First();
                    detail = new t_fm_recpay_detail() { sheet_no = pmst.sheet_no, voucher_no = rc.voucher_no, discount = 1, chr_selected = "1", coin_no = "RMB" };
                    // The single row offsets at most its own balance; any excess payment over it
                    // stays unmatched.
                    if (amt <= rc.amt)
                    {
                        detail.sheet_amt = -amt;
                        detail.sheet_amt_native = -amt;
                        dels.Add(detail);
                    }
                    else
                    {
                        detail.sheet_amt = -rc.amt;
                        detail.sheet_amt_native = -rc.amt;
                        dels.Add(detail);
                    }
                }

                decimal? toamt = 0;
                // Positive line for the outbound sheet for the full payment, carrying the sheet's
                // discount in other_amt; toamt keeps this original figure.
                detail = new t_fm_recpay_detail { sheet_no = pmst.sheet_no, voucher_no = mst.sheet_no, discount = 1, chr_selected = "1", sheet_amt = pmst.sheet_amt, coin_no = "RMB", sheet_amt_native = pmst.sheet_amt, other_amt = mst.dis_amt };
                toamt = detail.sheet_amt;
                dels.Add(detail);

                using (DbContextTransaction ts = this.Repository.Database.BeginTransaction())
                {
                    try
                    {
                        // The header amount becomes the net of all lines. In the 100 example, -30
                        // - 50 - 20 + 100 gives 0; if the rows totalled only 80, the header would
                        // keep 20.
                        pmst.sheet_amt = dels.Sum(v => v.sheet_amt_native);
                        this.Repository.Add(pmst);

                        foreach (t_fm_recpay_detail softDel in dels)
                        {
                            detail = softDel;
                            this.Repository.Add(detail);
                            this.Repository.Save();
                        }

                        // These fields are set after Add, so they reach the database through the
                        // tracked entity at the final Save.
                        pmst.approve_flag = "1";
                        pmst.confirm_man = pmst.oper_id;
                        pmst.work_date = DateTime.Now;

                        //修改销售出库单已付款金额
                        mst.paid_amt = (mst.paid_amt ?? 0) + (toamt ?? 0);

                        this.Repository.Save();
                        ts.Commit();

                        // payMoney reports the original payment amount, not the netted header
                        // amount.
                        payMoney = toamt.Value;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure undoes every insert and returns the exception message
                        // through err.
                        ts.Rollback();
                        err = ex.Message;
                        return false;
                    }
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// 销售出库单审批过账时，如果是捆绑商品需要转换成成分商品出库
        /// 调用存储过程pr_wm_combitem 
        /// </summary>
        /// <param name="master">销售出库单</param>
        /// <param name="details">销售出库单细表[记录]</param>
        /// <param name="err">异常消息</param>
        /// <returns>true：成功；false：失败</returns>
        public bool CombineStaToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            // Duplicate item numbers in details are harmless, since the query only tests
            // membership.
            var itemNos = details.Select(e => e.item_no).ToList();
            // Finds which of the sheet's items the item master marks with combine_sta "1".
            var exists = from i in this.Repository.t_bd_item_info
                         where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                         select i.item_no;

            var itemNoInfos = exists.ToList();

            if (itemNoInfos != null && itemNoInfos.Count > 0)
            {
                string itemNo = "";
                foreach (var item in itemNoInfos)
                {
                    // Builds a comma-separated list, e.g. "A1,B2," which is trimmed to "A1,B2" for
                    // the message.
                    itemNo = itemNo + item + ",";
                }

                if (!string.IsNullOrEmpty(itemNo))
                {
                    // The notice is set only for sheets whose trans_no is not SO; for SO sheets
                    // err stays as passed in.
                    if (master.trans_no != "SO")
                    {
                        err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品入库!", itemNo.Trim(','));
                    }
                }

                SqlParameter[] parameters = new SqlParameter[] {
					new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
					new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
				};

                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;

                // The procedure is given only the sheet number, with nothing from details, and an
                // empty tempsheet_no. Its affected-row count is ignored, and any SQL exception
                // propagates to the caller.
                int count = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no,@tempsheet_no", parameters);
                return true;
            }
            // With no bundled items nothing is executed; both paths return true.
            return true;
        }

        /// <summary>
        /// 销售出库单审批过账时，如果是自动加工需要转换[子商品]成[原材料]出库
        /// 调用存储过程pr_wm_autoprocess_combitem
        /// </summary>
        /// <param name="master">销售出库单</param>
        /// <param name="details">销售出库单细表[记录]</param>
        /// <param name="err">异常消息</param>
        /// <returns>true：成功；false：失败</returns>
        public bool AutoProcessToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            // Same lookup as the bundle case, but for combine_sta "P".
            var exists = from i in this.Repository.t_bd_item_info
                         where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                         select i.item_no;

            var itemNoInfos = exists.ToList();
            if (itemNoInfos != null && itemNoInfos.Count > 0)
            {
                string itemNo = "";
                foreach (var item in itemNoInfos)
                {
                    itemNo = itemNo + item + ",";
                }

                if (!string.IsNullOrEmpty(itemNo))
                {
                    // Unlike the bundle case, the notice is set whatever the trans_no.
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品出库!", itemNo.Trim(','));
                }

                SqlParameter[] parameters = new SqlParameter[] {
					new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
					new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
				};

                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = "";

                // Same call shape as pr_wm_combitem; the count is unused and errors are not caught
                // here.
                int count = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_autoprocess_combitem @sheet_no,@tempsheet_no", parameters);
                return true;
            }
            return true;
        }
    }
}
