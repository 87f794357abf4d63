using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The operators (t_sys_operator).
    /// </summary>
    public interface IOperService
    {
        /// <summary>The operator, or null.</summary>
        t_sys_operator GetOperator(string operId);

        /// <summary>Whether the operator is missing or blocked (oper_status 停用).</summary>
        bool CheckIsBlockUp(t_sys_operator oper);
    }
}
