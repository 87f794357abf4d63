/*
 * Looks up operators in t_sys_operator by trimmed id, giving null for a blank id, and tells
 * whether an operator is blocked.
 */
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// The operators of t_sys_operator.
    /// </summary>
    public class OperService : IOperService
    {
        /// <summary>oper_status of an operator who may no longer work.</summary>
        private const string BlockedStatus = "停用";

        public t_sys_operator GetOperator(string operId)
        {
            if (string.IsNullOrWhiteSpace(operId))
                return null;
            string id = operId.Trim();
            using (var repository = new EvmetorRepository())
            {
                return repository.t_sys_operator.FirstOrDefault(o => o.oper_id == id);
            }
        }

        public bool CheckIsBlockUp(t_sys_operator oper)
        {
            // A null operator counts as blocked, so a failed lookup passed straight in is refused.
            // The status is trimmed before the comparison.
            return oper == null || (oper.oper_status ?? string.Empty).Trim() == BlockedStatus;
        }
    }
}
