using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Pur.Contract
{
    /// <summary>
    /// Suppliers (t_bd_supcust_info rows with supcust_flag "S") and the states that bar them from
    /// business.
    /// </summary>
    public interface ISupplyService
    {
        /// <summary>
        /// The supplier with this code, or null.
        /// </summary>
        t_bd_supcust_info GetSupply(string supplyNo);

        /// <summary>
        /// The supplier whose code is id; when there is none, the suppliers whose code, name or
        /// pinyin code contains id.
        /// </summary>
        List<t_bd_supcust_info> GetSuppliesLike(string id);

        /// <summary>
        /// The same lookup over suppliers and customers together.
        /// </summary>
        List<t_bd_supcust_info> GetSuppliesCustomers(string id);

        /// <summary>冻结业务: ordering is stopped (order_flag "1").</summary>
        bool CheckIsFrozenBussiness(t_bd_supcust_info supply);

        /// <summary>冻结账款: payments are stopped (pay_flag "1").</summary>
        bool CheckIsFrozenCapital(t_bd_supcust_info supply);

        /// <summary>联营: the supplier's sale way is "C".</summary>
        bool CheckIsJointVenture(t_bd_supcust_info supply);
    }
}
