/*
 * Runs payment-way lookups against the t_bd_payment_info table and turns matching rows into
 * PayWayDTO or CustomerCostDTO objects. Two methods collect expression filters in a list and pass
 * it to Repository.Query with pay_way as the sort key. The other two query
 * Repository.t_bd_payment_info directly. The single-lookup methods return the match count, fill
 * the out DTO only when exactly one row matches, and write a message into msg when none match.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        #region 付款方式
        /// <summary>
        /// Returns payment ways sorted by pay_way, optionally filtered by pay_flag, without any
        /// codes in ignoreIds, then merged with the additional entries.
        /// </summary>
        public List<PayWayDTO> QueryPayWaySimple(string pay_flag, List<PayWayDTO> additional, List<string> ignoreIds)
        {
            IQueryable<t_bd_payment_info> entries = from t in Repository.t_bd_payment_info select t;

            if (!string.IsNullOrEmpty(pay_flag))
            {
                entries = entries.Where(t => t.pay_flag == pay_flag);
            }

            // Keeps rows whose acc_flag is not "1", including rows where it is null.
            entries = entries.Where(a => a.acc_flag != "1" || a.acc_flag == null);

            var payWays = entries.OrderBy(t => t.pay_way).Select(t => new PayWayDTO()
            {
                pay_way = t.pay_way,
                pay_name = t.pay_name,
                pay_memo = t.pay_memo,
                rate = t.rate
            });

            var list = payWays.ToList();

            if (ignoreIds != null && ignoreIds.Count > 0)
            {
                // ignoreIds is applied in memory after ToList, so the database still returns the
                // excluded rows.
                list = list.Where(m => !ignoreIds.Contains(m.pay_way)).ToList();
            }

            // 添加额外的付款方式在list当中
            if (additional != null && additional.Count > 0)
            {
                // Each entry is placed by its code: an empty code goes to the front, "other" goes
                // to index 1, and anything else goes to the end. For additional ["", "other", "X"]
                // and list [A, B], the result is ["", "other", A, B, "X"].
                foreach (var a in additional)
                {
                    if (a.pay_way == "")
                    {
                        list.Insert(0,a);
                    }
                    else if(a.pay_way == "other")
                    {
                        list.Insert(1, a);
                    }
                    else
                        list.Add(a);
                }
            }
            return list;
        }

        /// <summary>
        /// Finds payment ways whose code contains the trimmed query, and returns how many matched.
        /// </summary>
        public int QueryPayWayByIdWithType(string query, string payFlag, out PayWayDTO pDto, ref string msg)
        {
            pDto = null;
            // A blank query returns 0 without touching the database or msg.
            if (string.IsNullOrEmpty(query.Trim()))
                return 0;

            #region lambda

            var notContain = "ORD,DJF,MOY,RTN".Split(',');

            var condition = new List<Expression<Func<t_bd_payment_info, bool>>>();

            if (!string.IsNullOrEmpty(payFlag))
            {
                // A payFlag containing the character "0", such as "0|2", also excludes the codes
                // in notContain.
                if (payFlag.Contains("0"))
                {
                    condition.Add(t => !notContain.Contains(t.pay_way));
                }
                // payFlag is split on '|', so "0|2" matches rows with pay_flag "0" or "2".
                var arr = payFlag.Split('|');
                condition.Add(t => arr.Contains(t.pay_flag));
            }

            if (!string.IsNullOrEmpty(query.Trim()))
            {
                condition.Add(t => t.pay_way.Contains(query.Trim()));
            }

            #endregion

            var temp = Repository.Query<t_bd_payment_info, string>(condition, e => e.pay_way, true).ToList();
            int count = temp.Count();
            // With two or more matches, the count is returned, pDto stays null and msg is left
            // unchanged.
            if (count == 1)
            {
                var code = temp.FirstOrDefault();
                pDto = new PayWayDTO()
                {
                    pay_way = code.pay_way,
                    pay_name = code.pay_name,
                    rate = code.rate,
                    jf_flag = code.jf_flag,
                    jk_flag = code.jk_flag,
                    pay_memo = code.pay_memo
                };
            }
            else if (count == 0)
            {
                msg = "没有找到相关付款方式！";
                count = 0;
            }
            return count;
        }

        /// <summary>
        /// Paged search: query matches either code or name, jkFlag must equal jk_flag, and total
        /// receives the count produced by Repository.Query.
        /// </summary>
        public List<PayWayDTO> QueryPayWayWithType(string query, string payFlag,string jkFlag, int? pageIndex, int? pageSize,out int total)
        {
            #region lambda

            var notContain = "ORD,DJF,MOY,RTN".Split(',');

            var condition = new List<Expression<Func<t_bd_payment_info, bool>>>();

            // payFlag is trimmed before this check, so a payFlag made only of spaces adds no
            // pay_flag filter.
            if (!string.IsNullOrEmpty(payFlag.Trim()))
            {
                if (payFlag.Contains("0"))
                {
                    condition.Add(t => !notContain.Contains(t.pay_way));
                }
                var arr = payFlag.Split('|');
                condition.Add(t => arr.Contains(t.pay_flag));
            }

            if (!string.IsNullOrEmpty(query.Trim()))
            {
                condition.Add(t => t.pay_way.Contains(query.Trim()) || t.pay_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(jkFlag))
            {
                condition.Add(t => jkFlag.Equals(t.jk_flag));
            }

            condition.Add(a => a.acc_flag != "1" || a.acc_flag == null);

            #endregion

            var entries = Repository.Query<t_bd_payment_info, string>(condition, e => e.pay_way, true, pageIndex, pageSize, out total);

            // The page is sorted by pay_way again before being projected into DTOs.
            var payWays = entries.OrderBy(t => t.pay_way).Select(t => new PayWayDTO()
                {
                    pay_way = t.pay_way,
                    pay_name = t.pay_name,
                    pay_memo = t.pay_memo,
                    jf_flag = t.jf_flag,
                    jk_flag = t.jk_flag,
                    rate = t.rate
                });

            return payWays.ToList();
        }

        /// <summary>
        /// Looks up fee codes, meaning rows with pay_flag "4" other than YS and YF whose pay_way
        /// starts with the given prefix. For a single match, pDto gets a zero sub_amt and an empty
        /// remark.
        /// </summary>
        public int QueryCustomerCostWayById(string pay_way, out CustomerCostDTO pDto, ref string msg)
        {
            pDto = null;
            if (string.IsNullOrEmpty(pay_way.Trim()))
                return 0;

            #region lambda

          // The prefix is used untrimmed here, so leading or trailing spaces stay part of it.
          var  temp = Repository.t_bd_payment_info
                        .Where(t => t.pay_flag == "4" && t.pay_way != "YS" && t.pay_way != "YF" && t.pay_way.StartsWith(pay_way))
                        .ToList();
            int count = 0;
            if (temp.Any())
            {
                 count = temp.Count();
                if (count == 1)
                {
                    var code = temp.FirstOrDefault();
                    pDto = new CustomerCostDTO()
                    {
                        charge_no = code.pay_way,
                        charge_name = code.pay_name,
                        sub_amt = 0,
                        remark = ""
                    };
                }
            }
            else
            {
                // msg is set only when nothing matches; several matches return their count without
                // a message.
                msg = "该费用代码不存在！";  
                count = 0;
            }

            #endregion
            return count;
        }

        #endregion

    }
}
