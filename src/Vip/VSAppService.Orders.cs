using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VSAppService
    {
        /// <summary>
        /// 单据列表: each member special-price sheet of the page with its period, member type,
        /// operator, approver and stopper; a sheet is approved once it has an approver and stopped
        /// once it has a stop date. The page is already fetched, so the rows are read here and the
        /// caller's sort runs on them.
        /// </summary>
        private IQueryable<VSOrderDTO> GetOrderDTO(IQueryable<t_rm_vip_speprice_master> masters)
        {
            return masters.ToList().Select(m => new VSOrderDTO
            {
                SheetNo = m.sheet_no,
                SheetMemo = m.sheet_memo,
                BeginDate = m.begin_date.GetValueOrDefault(),
                EndDate = m.end_date.GetValueOrDefault(),
                VipType = m.vip_type,
                OperDate = m.oper_date.GetValueOrDefault(),
                OperMan = m.oper_man,
                ConfirmDate = m.confirm_date,
                ConfirmMan = m.confirm_man,
                StopDate = m.stop_date,
                StopMan = m.stop_man,
                IsApproved = !string.IsNullOrEmpty(m.confirm_man),
                IsStopped = m.stop_date.HasValue
            }).AsQueryable();
        }

        /// <summary>生鲜码金额的小数位数 (setting pos_plu_freshamt, 2 when unset).</summary>
        private string GetAmountCfg()
        {
            return _sysSetSrv.GetSystemValByVarId("pos_plu_freshamt", "2", true);
        }

        /// <summary>生鲜码重量的小数位数 (setting pos_plu_freshqty, 2 when unset).</summary>
        private string GetWeightCfg()
        {
            return _sysSetSrv.GetSystemValByVarId("pos_plu_freshqty", "2", true);
        }
    }
}
