using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RebatePlanAppService
    {
        /// <summary>
        /// 返利方案列表: the plans with their maker and approver names. The head office ("0000") sees every plan; another
        /// branch the plans it made and the plans whose range (t_rm_rebate_branch) holds it.
        /// </summary>
        protected IQueryable<RebatePlanOrderDTO> GetOrderDTO(IQueryable<t_rm_rebate_master> masters, string branchNo, string operId)
        {
            if (!string.IsNullOrEmpty(branchNo) && branchNo != "0000")
                masters = masters.Where(m => m.branch_no == branchNo
                    || Repository.t_rm_rebate_branch.Any(b => b.rebate_no == m.rebate_no && b.branch_no == branchNo));
            return from m in masters
                   join o in Repository.t_sys_operator on m.oper_id equals o.oper_id into opers
                   from o in opers.DefaultIfEmpty()
                   join c in Repository.t_sys_operator on m.confirm_man equals c.oper_id into confirms
                   from c in confirms.DefaultIfEmpty()
                   select new RebatePlanOrderDTO
                   {
                       rebate_no = m.rebate_no,
                       rebate_name = m.rebate_name,
                       rebate_type = m.rebate_type,
                       begin_date = m.begin_date,
                       end_date = m.end_date,
                       approved = m.approve_flag == ApproveFlag.Approved,
                       oper_id = m.oper_id,
                       oper_name = o.oper_name,
                       oper_date = m.oper_date,
                       confirm_man = m.confirm_man,
                       confirm_manName = c.oper_name,
                       confirm_date = m.confirm_date,
                       stop_man = m.stop_man,
                       stop_date = m.stop_date,
                       rebate_memo = m.rebate_memo
                   };
        }

        /// <summary>明细构造 of the plan's own save: builds each line as CreateDetail does, under the plan's rebate_no.</summary>
        private RebatePlanAppService Creater
        {
            get { return this; }
        }

        private t_rm_rebate_detail CreateDetailByDTO(RebatePlanDetailDTO dto, string rebateNo)
        {
            return CreateDetail(rebateNo, dto);
        }
    }
}
