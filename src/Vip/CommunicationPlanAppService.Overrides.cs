using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// The reads CommunicationAppService leaves to each sheet: plan list rows, a plan head by
    /// number, and the plan's member lines with the member's card data.
    /// </summary>
    public partial class CommunicationPlanAppService
    {
        /// <summary>
        /// One list row per plan. approve_flag "2" is a stopped plan (CreateStopMaster); a plan with
        /// a finish date is finished.
        /// </summary>
        protected override IQueryable<CommunicationPlanListDTO> GetOrderDTO(IQueryable<t_vip_gt_plan_master> masters)
        {
            return masters.Select(m => new CommunicationPlanListDTO
            {
                plan_no = m.plan_no,
                plan_name = m.plan_name,
                talk_content = m.talk_content,
                approve_flag = m.approve_flag,
                approved = m.approve_flag == ApproveFlag.Approved,
                stop_flag = m.approve_flag == "2" ? "1" : "0",
                finished_flag = m.finish_date != null ? "1" : "0",
                oper_date = m.oper_date,
                oper_man = m.oper_man,
                confirm_date = m.confirm_date,
                confirm_man = m.confirm_man,
                stop_date = m.stop_date,
                stop_man = m.stop_man,
                finish_date = m.finish_date
            });
        }

        /// <summary>The plan with this number, or null.</summary>
        public override CommunicationPlanDTO GetMaster(string sheetNo)
        {
            return GetMasters(new List<string> { sheetNo }).FirstOrDefault();
        }

        /// <summary>The plans with these numbers, with the names of their operators.</summary>
        public override List<CommunicationPlanDTO> GetMasters(List<string> sheetNos)
        {
            if (sheetNos == null)
                throw new ArgumentNullException("sheetNos");
            List<t_vip_gt_plan_master> masters = Repository.t_vip_gt_plan_master.Where(m => sheetNos.Contains(m.plan_no)).ToList();
            List<string> operIds = masters.SelectMany(m => new[] { m.oper_man, m.confirm_man, m.stop_man }).Where(o => o != null).Distinct().ToList();
            Dictionary<string, string> names = Repository.t_sys_operator.Where(o => operIds.Contains(o.oper_id))
                .ToList().GroupBy(o => o.oper_id).ToDictionary(g => g.Key, g => g.First().oper_name);
            Func<string, string> nameOf = id => id != null && names.ContainsKey(id) ? names[id] : null;
            return masters.Select(m => new CommunicationPlanDTO
            {
                plan_no = m.plan_no,
                plan_name = m.plan_name,
                model_no = m.model_no,
                mk_no = m.mk_no,
                talk_content = m.talk_content,
                begin_date = m.begin_date,
                end_date = m.end_date,
                finish_date = m.finish_date,
                stop_date = m.stop_date,
                stop_man = m.stop_man,
                stop_manName = nameOf(m.stop_man),
                approve_flag = m.approve_flag,
                isApproved = m.approve_flag == ApproveFlag.Approved,
                oper_date = m.oper_date,
                oper_man = m.oper_man,
                oper_manName = nameOf(m.oper_man),
                confirm_date = m.confirm_date,
                confirm_man = m.confirm_man,
                confirm_manName = nameOf(m.confirm_man)
            }).ToList();
        }

        /// <summary>
        /// The member lines with the member's card, name, sex, mobile, card date and type; a member
        /// or type that no longer exists leaves those columns empty. Lines keep the order of the
        /// query they come from.
        /// </summary>
        protected override List<CommunicationPlanDetailDTO> GetDetailDTO(IQueryable<t_vip_gt_plan_detail> details)
        {
            var rows = (from d in details
                        join i in Repository.t_rm_vip_info on d.card_id equals i.card_id into vi
                        from i in vi.DefaultIfEmpty()
                        join t in Repository.t_rm_vip_type on i.card_type equals t.type_id into vt
                        from t in vt.DefaultIfEmpty()
                        select new { d, i, t }).ToList();
            return rows.Select(r => new CommunicationPlanDetailDTO
            {
                flow_id = r.d.flow_id,
                plan_no = r.d.plan_no,
                card_id = r.d.card_id,
                talk_status = r.d.talk_status,
                card_no = r.i == null ? null : r.i.card_no,
                vip_name = r.i == null ? null : r.i.vip_name,
                vip_sex = r.i == null ? null : r.i.vip_sex,
                mobile = r.i == null ? null : r.i.mobile,
                oper_date = r.i == null ? null : r.i.oper_date,
                vip_typename = r.t == null ? null : r.t.type_name
            }).ToList();
        }
    }
}
