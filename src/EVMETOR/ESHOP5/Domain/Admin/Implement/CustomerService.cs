/*
 * Serves customer lookups and freeze checks by handing them to SupplyService. The lookup goes
 * through its static FindLike with the partner type limited to "C". Both freeze checks go to one
 * SupplyService instance, which is created together with this service.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// Customers from t_bd_supcust_info, looked up and judged as the suppliers are.
    /// </summary>
    public class CustomerService : ICustomerService
    {
        private readonly SupplyService _partners = new SupplyService();

        public List<t_bd_supcust_info> GetCustomersLike(string id)
        {
            return SupplyService.FindLike(id, new[] { "C" });
        }

        public bool CheckIsFrozenBussiness(t_bd_supcust_info customer)
        {
            return _partners.CheckIsFrozenBussiness(customer);
        }

        public bool CheckIsFrozenCapital(t_bd_supcust_info customer)
        {
            return _partners.CheckIsFrozenCapital(customer);
        }
    }
}
