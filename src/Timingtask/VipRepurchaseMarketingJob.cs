/*
 * Quartz job that reprocesses historical repurchase transaction data, and never runs concurrently
 * with itself. When both system settings allow it, it runs pr_vip_repurchase_plan_flow_proc once
 * and then sets vip_proc_his_data back to "0". Later triggers therefore do nothing until that flag
 * is set to "1" again. Errors are logged and never reach the scheduler.
 */
using Quartz;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    using Common = EVMETOR.ESHOP5.Common;
    /// <summary>
    /// 会员复购营销方案计划定时
    ///  - 处理历史交易流水数据
    /// </summary>
    [DisallowConcurrentExecution]
    public class VipRepurchaseMarketingJob : IJob
    {
        private EvmetorRepository _repository;
        private ISysSettingService _sysSettingSrv;
        /// <summary>
        /// Each job instance builds its own repository and settings service.
        /// </summary>
        public VipRepurchaseMarketingJob()
            : base()
        {
            _repository = new EvmetorRepository();
            _sysSettingSrv = new SysSettingService();
        }
        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {
                // The returned flag is not used; ProcHistoryData already catches its own errors.
                bool res = ProcHistoryData();
            }
            catch (Exception ex)
            {
                Common.Logger.Debug(ex.ToString());
            }
        }



        /// <summary>
        /// 会员复购营销历史交易数据
        /// </summary>
        public bool IsProcHistoryFuncOn()
        {
            // vafunc_19 counts as on for any value except "0", while vip_proc_his_data counts only
            // when it is exactly "1"; both must hold.
            bool isVARepurchaseFuncOn = !"0".Equals(_sysSettingSrv.GetSystemValByVarId("vafunc_19", "0", true));
            bool isProcHistoryStart = "1".Equals(_sysSettingSrv.GetSystemValByVarId("vip_proc_his_data", "0", true));
            if (!isVARepurchaseFuncOn) return false;
            if (!isProcHistoryStart) return false;
            return true;
        }
        /// <summary>
        /// 重新执行，系统会再次对历史数据进行处理
        /// </summary>
        /// <returns></returns>
        public bool ProcHistoryData()
        {
            bool ret = false;
            if (!IsProcHistoryFuncOn()) return ret;

            try
            {
                int res = _repository.Database.ExecuteSqlCommand("exec pr_vip_repurchase_plan_flow_proc");
                // The flag is reset only after the procedure returns without an exception; if it
                // throws, the flag stays "1" and the next trigger tries again.
                _sysSettingSrv.UpdateSystemValByVarId("vip_proc_his_data", "0");
                ret = true;
            }
            catch (Exception ex)
            {
                ret = false;
                Common.Logger.Debug(ex);
            }
            return ret;
        }
    }
}
