using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// Customers (t_bd_supcust_info rows with supcust_flag "C") and the states that bar them from
    /// business; the same flags as the suppliers'.
    /// </summary>
    public interface ICustomerService
    {
        /// <summary>
        /// The customer whose code is id; when there is none, the customers whose code, name or
        /// pinyin code contains id.
        /// </summary>
        List<t_bd_supcust_info> GetCustomersLike(string id);

        /// <summary>冻结业务 (order_flag "1").</summary>
        bool CheckIsFrozenBussiness(t_bd_supcust_info customer);

        /// <summary>冻结账款 (pay_flag "1").</summary>
        bool CheckIsFrozenCapital(t_bd_supcust_info customer);
    }
}
