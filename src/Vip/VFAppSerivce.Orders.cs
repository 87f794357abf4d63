/*
 * Turns a page of member fee sheets into list rows. Each sheet is left-joined to its branch, its
 * operator, its approver (both from t_sys_operator) and its member card, and the member conditions
 * read by Condition then narrow the rows. The query stays deferred, so nothing is read until the
 * caller enumerates it.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VFAppSerivce
    {
        /// <summary>
        /// 单据列表: each member fee sheet of the page with its branch, operator and approver names and
        /// the member (name, phones, card number). The list's member conditions in dic (card_no,
        /// vip_name, mobile; blank ones are left out) keep the sheets whose member matches.
        /// </summary>
        private IQueryable<VFOrderDTO> GetOrderDTO(IQueryable<t_vf_sheet_master> masters, Dictionary<string, object> dic)
        {
            // Each join uses DefaultIfEmpty, so a sheet whose branch, operator, approver or member
            // is missing still appears, with those names null.
            var q = from m in masters
                    join b in Repository.t_bd_branch_info on m.branch_no equals b.branch_no into bs
                    from b in bs.DefaultIfEmpty()
                    join o in Repository.t_sys_operator on m.oper_id equals o.oper_id into os
                    from o in os.DefaultIfEmpty()
                    join c in Repository.t_sys_operator on m.confirm_id equals c.oper_id into cs
                    from c in cs.DefaultIfEmpty()
                    join v in Repository.t_rm_vip_info on m.card_id equals v.card_id into vs
                    from v in vs.DefaultIfEmpty()
                    select new VFOrderDTO
                    {
                        sheet_no = m.sheet_no,
                        approved = m.approve_flag == "1",
                        branch_name = b.branch_name,
                        sheet_amt = m.sheet_amt,
                        oper_name = o.oper_name,
                        oper_date = m.oper_date,
                        confirm_manName = c.oper_name,
                        memo = m.memo,
                        vip_name = v.vip_name,
                        vip_tel = v.vip_tel,
                        mobile = v.mobile,
                        card_no = v.card_no
                    };
            // A missing or blank condition gives null and adds no filter. The filters that remain
            // all apply together, with card_no matched exactly and vip_name as a substring.
            string cardNo = Condition(dic, "card_no"), vipName = Condition(dic, "vip_name"), mobile = Condition(dic, "mobile");
            if (cardNo != null) q = q.Where(d => d.card_no == cardNo);
            if (vipName != null) q = q.Where(d => d.vip_name.Contains(vipName));
            // One value matches either phone field: the mobile or vip_tel.
            if (mobile != null) q = q.Where(d => d.mobile == mobile || d.vip_tel == mobile);
            return q;
        }

        /// <summary>
        /// A null dic, a missing key or a null value gives null. Otherwise the value's text is
        /// trimmed, so "  ab  " becomes "ab" and "   " becomes null.
        /// </summary>
        private static string Condition(Dictionary<string, object> dic, string key)
        {
            object value;
            if (dic == null || !dic.TryGetValue(key, out value) || value == null) return null;
            string text = value.ToString().Trim();
            return text.Length == 0 ? null : text;
        }
    }
}
