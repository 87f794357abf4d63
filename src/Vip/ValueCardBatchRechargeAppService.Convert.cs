using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class ValueCardBatchRechargeAppService
    {
        /// <summary>
        /// The rows one batch recharge writes: per card, the new balance (the stored, encoded balance
        /// plus the recharge and, when the bonus is not paid in instalments, the bonus; dic keeps
        /// the balance as read, which the update requires to be unchanged) and the total saved, a
        /// ledger row 储值卡批量充值 (oper_type 4, db_flag 1, real_amt the amount paid) and, for bonus
        /// points, a points row; one payment row of the pay way for the whole batch under flow_no.
        /// Cards that are not members are skipped.
        /// </summary>
        private void Convert2VipSavelistAndPayflow(string oper_id, string loginBranchNo, string flow_no, string pay_way,
            List<ValueCardBatchRechargeDTO> rechargeLst, string memo,
            ref List<t_rm_vip_savelist> tb_savelist, ref t_rm_payflow tb_payflow, ref List<t_rm_vip_info> vip,
            ref List<t_rm_vip_acclist> tb_vipacc, ref Dictionary<string, string> dic, string saleId)
        {
            DateTime now = DateTime.Now;
            decimal saleAmount = 0, payAmount = 0;
            foreach (var item in rechargeLst)
            {
                string cardId = (item.card_id ?? "").Trim();
                var info = Repository.t_rm_vip_info.AsNoTracking().FirstOrDefault(v => v.card_id == cardId);
                if (info == null || dic.ContainsKey(info.card_id)) continue;

                decimal recharge = item.recharge_amt ?? 0;
                decimal send = item.send_cnt > 1 ? 0 : item.send_amt ?? 0;
                decimal paid = item.pay_amt.HasValue && item.pay_amt.Value != 0 ? item.pay_amt.Value : recharge;
                decimal balance = string.IsNullOrEmpty(info.residual_amt) ? 0 : LockOper.AmountDecrypt(info.residual_amt);
                balance += recharge + send;

                dic[info.card_id] = info.residual_amt;
                info.residual_amt = LockOper.AmountEncrypt(balance);
                info.save_amt = (info.save_amt ?? 0) + recharge;
                vip.Add(info);

                tb_savelist.Add(new t_rm_vip_savelist
                {
                    card_id = info.card_id,
                    card_no = info.card_no,
                    card_type = info.card_type,
                    branch_no = loginBranchNo,
                    flow_no = flow_no,
                    db_flag = 1,
                    consum_amt = recharge,
                    send_amt = send,
                    remain_amt = balance,
                    oper_des = "储值卡批量充值",
                    oper_type = "4",
                    oper_id = oper_id,
                    ope_date = now,
                    memo = string.IsNullOrEmpty(item.memo) ? memo : item.memo,
                    sale_qty = 0,
                    real_amt = paid,
                    com_flag = "0",
                    pay_num = 0
                });

                decimal acc = item.send_acc ?? 0;
                if (acc != 0)
                {
                    decimal points = (info.acc_num ?? 0) - (info.dec_num ?? 0) + acc;
                    tb_vipacc.Add(new t_rm_vip_acclist
                    {
                        card_id = info.card_id,
                        card_no = info.card_no,
                        card_type = info.card_type,
                        branch_no = loginBranchNo,
                        db_flag = "1",
                        acc_num = acc,
                        remain_acc = points.ToString("0.####"),
                        oper_des = "储值卡充值赠送积分",
                        oper_type = "2",
                        oper_id = oper_id,
                        ope_date = now,
                        memo = memo
                    });
                }
                saleAmount += recharge;
                payAmount += paid;
            }

            tb_payflow = new t_rm_payflow
            {
                flow_no = flow_no,
                flow_id = 1,
                branch_no = loginBranchNo,
                sell_way = "A",
                sale_amount = saleAmount,
                pay_way = pay_way,
                pay_card = "",
                coin_no = "RMB",
                coin_rate = 1,
                pay_amount = payAmount,
                oper_date = now,
                oper_id = oper_id,
                memo = memo,
                voucher_no = "",
                shift_no = "",
                pay_flag = "0",
                com_flag = "0",
                sale_man = saleId ?? ""
            };
        }

        /// <summary>The franchise store's stored-value grant (t_sys_saving_grant) whose period holds today, or null.</summary>
        private SavingGrant GetJMDGrant(string branchNo)
        {
            DateTime today = DateTime.Today;
            return Repository.Database.SqlQuery<SavingGrant>(
                "SELECT TOP 1 branch_no, grant_amt, grant_type, begin_date, end_date FROM t_sys_saving_grant WHERE branch_no = @branch_no AND begin_date <= @today AND end_date >= @today ORDER BY begin_date DESC",
                new SqlParameter("@branch_no", branchNo ?? ""), new SqlParameter("@today", today)).FirstOrDefault();
        }

        /// <summary>
        /// The grant amount holds per month (grant_type m), quarter (s) or year (other types): the
        /// grant's dates become those of the month, quarter or year of today, kept inside the grant's
        /// own period.
        /// </summary>
        private void SetJMDGrantDate(SavingGrant grant)
        {
            DateTime today = DateTime.Today;
            DateTime begin;
            int months;
            switch ((grant.grant_type ?? "").Trim())
            {
                case "m": begin = new DateTime(today.Year, today.Month, 1); months = 1; break;
                case "s": begin = new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1); months = 3; break;
                default: begin = new DateTime(today.Year, 1, 1); months = 12; break;
            }
            DateTime end = begin.AddMonths(months).AddSeconds(-1);
            if (!grant.begin_date.HasValue || grant.begin_date < begin) grant.begin_date = begin;
            if (!grant.end_date.HasValue || grant.end_date > end) grant.end_date = end;
        }

        /// <summary>
        /// What the branch has recharged between the dates: the stored-value ledger's recharges,
        /// reversals and returns, each with its sign (db_flag).
        /// </summary>
        private decimal GetJMDUsedAmt(string branchNo, DateTime? beginDate, DateTime? endDate)
        {
            return Repository.Database.SqlQuery<decimal>(
                @"SELECT ISNULL(SUM(consum_amt * (CASE db_flag WHEN 1 THEN 1 WHEN -1 THEN -1 ELSE 0 END)), 0) FROM t_rm_vip_savelist
                  WHERE oper_des IN ('储值卡充值','储值卡-专项充值','储值卡-专项赠送充值','储值卡批量充值','储值卡反冲','储值卡金额返还','储值卡-专项金额返还')
                    AND branch_no = @branch_no AND ope_date >= @begin_date AND ope_date <= @end_date",
                new SqlParameter("@branch_no", branchNo ?? ""),
                new SqlParameter("@begin_date", (object)beginDate ?? DBNull.Value),
                new SqlParameter("@end_date", (object)endDate ?? DBNull.Value)).FirstOrDefault();
        }

        /// <summary>A row of t_sys_saving_grant.</summary>
        private class SavingGrant
        {
            public string branch_no { get; set; }
            public decimal? grant_amt { get; set; }
            public string grant_type { get; set; }
            public DateTime? begin_date { get; set; }
            public DateTime? end_date { get; set; }
        }
    }
}
