using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// Sales staff (t_rm_saleman).
    /// </summary>
    public class SaleManService
    {
        /// <summary>
        /// The salesperson with this id who is not disabled (sale_status "1"), or null.
        /// </summary>
        public t_rm_saleman QuerySaleManById(string saleId)
        {
            if (string.IsNullOrWhiteSpace(saleId))
                return null;
            string id = saleId.Trim();
            using (var repository = new EvmetorRepository())
            {
                return repository.t_rm_saleman.AsNoTracking()
                    .FirstOrDefault(e => e.sale_id == id && (e.sale_status == null || e.sale_status != "1"));
            }
        }
    }
}
