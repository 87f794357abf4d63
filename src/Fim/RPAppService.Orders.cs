using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>付款方式: the pay way of a receipt that is paid from the customer's stored-value card.</summary>
    public enum payment_flag
    {
        储值卡支付
    }

    public partial class RPAppService
    {
        /// <summary>
        /// 收款单列表: the receipts with their customer, maker and approver names. The head office ("0000") sees every
        /// receipt; another branch the receipts made at it (branch_flag) or for it (other2).
        /// </summary>
        protected IQueryable<RPOrderDTO> GetOrderDTO(IQueryable<t_fm_recpay_master> masters, string branchNo, string operId)
        {
            if (!string.IsNullOrEmpty(branchNo) && branchNo != "0000")
                masters = masters.Where(m => m.branch_flag == branchNo || m.other2 == branchNo);
            return from m in masters
                   join s in Repository.t_bd_supcust_info on m.supcust_no equals s.supcust_no into sups
                   from s in sups.DefaultIfEmpty()
                   join o in Repository.t_sys_operator on m.oper_id equals o.oper_id into opers
                   from o in opers.DefaultIfEmpty()
                   join c in Repository.t_sys_operator on m.confirm_man equals c.oper_id into confirms
                   from c in confirms.DefaultIfEmpty()
                   select new RPOrderDTO
                   {
                       sheet_no = m.sheet_no,
                       approved = m.approve_flag == ApproveFlag.Approved,
                       sup_no = m.supcust_no,
                       sup_name = s.sup_name,
                       branch_no = m.other2,
                       pay_way = m.pay_way,
                       sheet_amt = m.sheet_amt,
                       oper_id = m.oper_id,
                       oper_name = o.oper_name,
                       oper_date = m.oper_date,
                       confirm_man = m.confirm_man,
                       confirm_manName = c.oper_name,
                       work_date = m.work_date,
                       memo = m.memo
                   };
        }
    }
}
