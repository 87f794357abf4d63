using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The code lists of t_bd_base_code.
    /// </summary>
    public interface IBaseCodeService
    {
        /// <summary>供应商经营方式 (type_no 'SW'), by code_id.</summary>
        List<t_bd_base_code> GetSupplyDistModes();
    }
}
