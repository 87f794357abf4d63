using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public partial class PromotionGuideAppService
    {
        /// <summary>
        /// 方案列表: each plan with its period, member range, operator, approver and stopper;
        /// approve_flag "1" is approved, "2" approved and stopped. DayTypeName is the plan's
        /// days of the week: one character per day 1 to 7, "1" where it runs.
        /// </summary>
        private IQueryable<PromotionGuideQueryDTO> GetOrderDTO(IQueryable<t_rm_plan_master> masters)
        {
            return masters.Select(m => new PromotionGuideQueryDTO
            {
                PlanNo = m.plan_no,
                PlanName = m.plan_name,
                BeginDate = m.begin_date.Value,
                EndDate = m.end_date.Value,
                VipType = m.vip_type,
                OperDate = m.oper_date.Value,
                OperMan = m.oper_man,
                ConfirmDate = m.confirm_date,
                ConfirmMan = m.confirm_man,
                StopDate = m.stop_date,
                StopMan = m.stop_man,
                DayTypeName = m.week,
                IsApproved = m.approve_flag == "1" || m.approve_flag == "2",
                IsStopped = m.approve_flag == "2"
            });
        }
    }
}
