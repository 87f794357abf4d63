/*
 * Builds what the registration sheet pages read: list rows, heads and contact lines. The list rows
 * stay a query with a left join to salespeople, so the caller can still filter and page them.
 * GetMaster and GetMasters load the heads first, then fetch operator and salesperson names in two
 * lookups and join them in memory. The contact lines are joined to member, type and branch in one
 * query, then projected in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// The reads CommunicationAppService leaves to each sheet: registration list rows, a sheet
    /// head by number, and the contact lines with the member's card data.
    /// </summary>
    public partial class CommunicationRegistrationAppService
    {
        /// <summary>One list row per registration sheet, with the salesperson's name.</summary>
        protected override IQueryable<CommunicationRegistrationListDTO> GetOrderDTO(IQueryable<t_vip_ta_flow_master> masters)
        {
            // The left join keeps a sheet whose sale_id matches no salesperson, so such sheets
            // still appear in the list.
            return from m in masters
                   join s in Repository.t_rm_saleman on m.sale_id equals s.sale_id into ms
                   from s in ms.DefaultIfEmpty()
                   select new CommunicationRegistrationListDTO
                   {
                       sheet_no = m.sheet_no,
                       sale_id = m.sale_id,
                       sale_name = s.sale_name,
                       plan_no = m.plan_no,
                       approve_flag = m.approve_flag,
                       approved = m.approve_flag == ApproveFlag.Approved,
                       oper_date = m.oper_date,
                       oper_man = m.oper_man,
                       confirm_date = m.confirm_date,
                       confirm_man = m.confirm_man
                   };
        }

        /// <summary>The registration sheet with this number, or null.</summary>
        public override CommunicationRegistrationDTO GetMaster(string sheetNo)
        {
            // Goes through GetMasters so that a single head gets the same name lookups; an unknown
            // number gives an empty list and so null.
            return GetMasters(new List<string> { sheetNo }).FirstOrDefault();
        }

        /// <summary>The registration sheets with these numbers, with the operator and salesperson names.</summary>
        public override List<CommunicationRegistrationDTO> GetMasters(List<string> sheetNos)
        {
            // The check runs before any query, so a null list fails at once rather than inside the
            // Contains translation.
            if (sheetNos == null)
                throw new ArgumentNullException("sheetNos");
            // Contains becomes one IN query. The heads come back in the database's order, not the
            // order of sheetNos, and a number repeated in sheetNos still yields one head.
            List<t_vip_ta_flow_master> masters = Repository.Set<t_vip_ta_flow_master>().Where(m => sheetNos.Contains(m.sheet_no)).ToList();
            // Both the creator and the confirmer need names. Nulls are dropped and the ids
            // de-duplicated, so the operator query asks only for real, distinct ids.
            List<string> operIds = masters.SelectMany(m => new[] { m.oper_man, m.confirm_man }).Where(o => o != null).Distinct().ToList();
            // GroupBy with First keeps a single name when several operator rows share an id, so
            // ToDictionary cannot throw on a duplicate key.
            Dictionary<string, string> names = Repository.t_sys_operator.Where(o => operIds.Contains(o.oper_id))
                .ToList().GroupBy(o => o.oper_id).ToDictionary(g => g.Key, g => g.First().oper_name);
            // The salesperson ids are collected the same way as the operator ids, and looked up in
            // a separate dictionary.
            List<string> saleIds = masters.Select(m => m.sale_id).Where(s => s != null).Distinct().ToList();
            Dictionary<string, string> saleNames = Repository.t_rm_saleman.Where(s => saleIds.Contains(s.sale_id))
                .ToList().GroupBy(s => s.sale_id).ToDictionary(g => g.Key, g => g.First().sale_name);
            // Gives null for a null id, or for an id missing from the map, such as a salesperson
            // with no row. This avoids both ArgumentNullException and KeyNotFoundException.
            Func<Dictionary<string, string>, string, string> nameOf = (map, id) => id != null && map.ContainsKey(id) ? map[id] : null;
            return masters.Select(m => new CommunicationRegistrationDTO
            {
                sheet_no = m.sheet_no,
                sale_id = m.sale_id,
                sale_name = nameOf(saleNames, m.sale_id),
                plan_no = m.plan_no,
                approve_flag = m.approve_flag,
                isApproved = m.approve_flag == ApproveFlag.Approved,
                oper_date = m.oper_date,
                oper_man = m.oper_man,
                oper_manName = nameOf(names, m.oper_man),
                confirm_date = m.confirm_date,
                confirm_man = m.confirm_man,
                confirm_manName = nameOf(names, m.confirm_man)
            }).ToList();
        }

        /// <summary>
        /// The contact lines with the member's card, name, sex, mobile, type, branch and card date;
        /// a member that no longer exists leaves those columns empty. Lines keep the order of the
        /// query they come from.
        /// </summary>
        protected override List<CommunicationRegistrationDetailDTO> GetDetailDTO(IQueryable<t_vip_ta_flow_detail> details)
        {
            // The left joins keep every contact line even when its member is gone. Type and branch
            // are joined on the member's columns, so they are empty too when the member is
            // missing. ToList runs the query before the null checks below.
            var rows = (from d in details
                        join i in Repository.t_rm_vip_info on d.card_id equals i.card_id into vi
                        from i in vi.DefaultIfEmpty()
                        join t in Repository.t_rm_vip_type on i.card_type equals t.type_id into vt
                        from t in vt.DefaultIfEmpty()
                        join b in Repository.t_bd_branch_info on i.branch_no equals b.branch_no into vb
                        from b in vb.DefaultIfEmpty()
                        select new { d, i, t, b }).ToList();
            // Every member column becomes null when the member is missing, except oper_date. It
            // falls back to DateTime's default value, both for a missing member and for a member
            // with no date.
            return rows.Select(r => new CommunicationRegistrationDetailDTO
            {
                flow_id = r.d.flow_id,
                sheet_no = r.d.sheet_no,
                card_id = r.d.card_id,
                talk_date = r.d.talk_date,
                talk_status = r.d.talk_status,
                talk_type = r.d.talk_type,
                talk_result = r.d.talk_result,
                card_no = r.i == null ? null : r.i.card_no,
                vip_name = r.i == null ? null : r.i.vip_name,
                vip_sex = r.i == null ? null : r.i.vip_sex,
                mobile = r.i == null ? null : r.i.mobile,
                oper_date = r.i == null ? default(DateTime) : r.i.oper_date.GetValueOrDefault(),
                vip_typename = r.t == null ? null : r.t.type_name,
                branch_name = r.b == null ? null : r.b.branch_name
            }).ToList();
        }
    }
}
