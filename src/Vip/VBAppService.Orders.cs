using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VBAppService
    {
        /// <summary>
        /// 方案列表: each birthday plan of the page with its period, coupon value, operator, approver
        /// and stopper. approve_flag Approve is approved, Stop approved and stopped; the plan type
        /// shows as 商品, 类别 or 货号. The page is already fetched, so the rows are read here and
        /// the caller's sort runs on them.
        /// </summary>
        private IQueryable<VBOrderDTO> GetOrderDTO(IQueryable<t_vip_birthday_plan_master> masters)
        {
            return masters.ToList().Select(m => new VBOrderDTO
            {
                PlanNo = m.plan_no,
                PlanName = m.plan_name,
                PlanMemo = m.plan_memo,
                BeginDate = m.begin_date.GetValueOrDefault(),
                EndDate = m.end_date.GetValueOrDefault(),
                Weeks = m.weeks,
                VipType = m.vip_type,
                OperDate = m.oper_date.GetValueOrDefault(),
                OperMan = m.oper_man,
                ConfirmDate = m.confirm_date,
                ConfirmMan = m.confirm_man,
                StopDate = m.stop_date,
                StopMan = m.stop_man,
                PlanTypeName = m.plan_type == PlanType.Class ? "类别" : m.plan_type == PlanType.ItemNo ? "货号" : "商品",
                DayTypeName = m.day_type,
                DiscountValue = m.discount_value.GetValueOrDefault(),
                MaxNum = m.max_num.GetValueOrDefault(),
                IsApproved = m.approve_flag == ApprovalStatus.Approve || m.approve_flag == ApprovalStatus.Stop,
                IsStopped = m.approve_flag == ApprovalStatus.Stop
            }).AsQueryable();
        }
    }
}
