/*
 * Returns the codes of t_bd_base_code whose type_no is "SW", ordered by code_id; ToList runs the
 * query inside the using block, so the list is fully loaded before the repository is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// The code lists of t_bd_base_code, one list per type_no.
    /// </summary>
    public class BaseCodeService : IBaseCodeService
    {
        public List<t_bd_base_code> GetSupplyDistModes()
        {
            using (var repository = new EvmetorRepository())
            {
                return repository.t_bd_base_code.Where(c => c.type_no == "SW").OrderBy(c => c.code_id).ToList();
            }
        }
    }
}
