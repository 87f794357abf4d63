/*
 * Checks operator logins in stages and records logins and lock-outs. Authentication(uId, uPwd) is
 * the base check: the operator exists, the password matches after trimming, and the operator is
 * not blocked. The admin and area checks run the base check first, while the MAC check takes its
 * result. Each adds one condition and replaces the result with a failed AuthResult when that
 * condition fails. RecordLastTime and LockLogOut write to the database with parameterized SQL,
 * each in its own repository.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// Login checks of the operators (t_sys_operator, t_sys_operator_mac) and the records of their
    /// activity (last_time, t_sys_operator_log).
    /// </summary>
    public class LoginService : ILogInService, ILogInAreaService, ILogOutService
    {
        private readonly IOperService _operSrv = new OperService();
        private readonly IOperGrantService _grantSrv = new OperGrantService();

        /// <summary>
        /// isMobile marks a login from the phone app; it passes the same checks.
        /// </summary>
        public AuthResult Authentication(string uId, string uPwd, bool isMobile = false)
        {
            // GetOperator returns null for a blank id, so an empty uId ends here with the
            // not-found message.
            t_sys_operator oper = _operSrv.GetOperator(uId);
            if (oper == null)
                return Fail("操作员不存在！");
            // Nulls count as empty and both sides are trimmed, so a stored "abc " accepts "abc".
            // The comparison is ordinal and case-sensitive.
            if ((oper.oper_pw ?? string.Empty).Trim() != (uPwd ?? string.Empty).Trim())
                return Fail("密码错误！");
            // The blocked check runs only after the password matches, so a blocked operator who
            // gives a wrong password gets the password message.
            if (_operSrv.CheckIsBlockUp(oper))
                return Fail("操作员已停用！");
            return new AuthResult
            {
                Success = true,
                OperId = oper.oper_id.Trim(),
                OperName = oper.oper_name,
                BranchNo = oper.branch_no,
                AreaNo = oper.area_no,
                IsSuper = _grantSrv.SuperGrant_flag(oper.oper_id)
            };
        }

        public AuthResult AuthenticationForAdmLogin(string uId, string uPwd)
        {
            AuthResult result = Authentication(uId, uPwd);
            // A failed base check passes through with its own message; only a successful login
            // without super rights is turned away.
            if (result.Success && !result.IsSuper)
                return Fail("没有后台登录权限！");
            return result;
        }

        public AuthResult CheckLocalMac(AuthResult authResult, string mac)
        {
            // A null or failed result is returned unchanged, so this check can follow any
            // Authentication call.
            if (authResult == null || !authResult.Success)
                return authResult;
            string operId = authResult.OperId;
            string address = (mac ?? string.Empty).Trim();
            using (var repository = new EvmetorRepository())
            {
                var bound = repository.Set<t_sys_operator_mac>().Where(m => m.oper_id == operId).Select(m => m.mac_addr).ToList();
                // An operator with no bound addresses may log in from any computer. Otherwise the
                // given address must equal one bound address after trimming, ignoring case, so
                // "AA-BB" matches a stored "aa-bb ".
                if (bound.Count > 0 && !bound.Any(m => string.Equals((m ?? string.Empty).Trim(), address, StringComparison.OrdinalIgnoreCase)))
                    return Fail("此电脑不允许该操作员登录！");
            }
            return authResult;
        }

        public AuthResult Authentication(string uId, string uPwd, string branch)
        {
            AuthResult result = Authentication(uId, uPwd);
            if (!result.Success)
                return result;
            // Only an operator with an area number may log in this way.
            string area = (result.AreaNo ?? string.Empty).Trim();
            if (area.Length == 0)
                return Fail("该操作员不是区域操作员！");
            string branchNo = (branch ?? string.Empty).Trim();
            // The head office branch skips the check. Any other branch must exist with a
            // branch_clsno that starts with the area: area "01" accepts class "0103" but not
            // "0201".
            if (branchNo != BranchConsts.ProductCenterNo)
            {
                using (var repository = new EvmetorRepository())
                {
                    if (!repository.t_bd_branch_info.Any(b => b.branch_no == branchNo && b.branch_clsno.StartsWith(area)))
                        return Fail("该机构不属于操作员的区域！");
                }
            }
            // The result reports the chosen branch in place of the operator's own branch_no.
            result.BranchNo = branchNo;
            return result;
        }

        public void RecordLastTime(string operId)
        {
            using (var repository = new EvmetorRepository())
            {
                // The time comes from the server clock. An unknown id updates no rows and raises
                // no error.
                repository.Database.ExecuteSqlCommand("UPDATE t_sys_operator SET last_time = @last_time WHERE oper_id = @oper_id",
                    new SqlParameter("@last_time", DateTime.Now),
                    new SqlParameter("@oper_id", operId ?? string.Empty));
            }
        }

        public void LockLogOut(string operGuid, string serverIP, string branchNo, string operId, string tradeVersion, ref string msg)
        {
            // On success msg is empty; on failure it holds the exception message, and the
            // exception does not leave this method.
            try
            {
                using (var repository = new EvmetorRepository())
                {
                    repository.Database.ExecuteSqlCommand(
                        "INSERT INTO t_sys_operator_log (oper_date, oper_id, computer_name, trans_no, branch_no, description, memo, modify_type, modify_values, table_name)"
                        + " VALUES (@oper_date, @oper_id, @computer_name, @trans_no, @branch_no, @description, @memo, @modify_type, @modify_values, @table_name)",
                        new SqlParameter("@oper_date", DateTime.Now),
                        new SqlParameter("@oper_id", operId ?? string.Empty),
                        new SqlParameter("@computer_name", serverIP ?? string.Empty),
                        new SqlParameter("@trans_no", "系统后台-锁定退出"),
                        new SqlParameter("@branch_no", branchNo ?? string.Empty),
                        new SqlParameter("@description", string.Format("用户{0}，登录机构{1}锁定退出", operId, branchNo)),
                        new SqlParameter("@memo", string.Format("{0},{1}", operGuid, tradeVersion)),
                        new SqlParameter("@modify_type", "U"),
                        new SqlParameter("@modify_values", "锁定退出"),
                        new SqlParameter("@table_name", "t_sys_operator"));
                }
                msg = string.Empty;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
        }

        private static AuthResult Fail(string message)
        {
            return new AuthResult { Success = false, Message = message };
        }
    }
}
