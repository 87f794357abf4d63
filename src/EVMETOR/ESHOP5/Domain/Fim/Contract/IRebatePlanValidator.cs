using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Contract
{
    /// <summary>
    /// The validator of the rebate plans; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface IRebatePlanValidator : ISheetValidator<t_rm_rebate_master, t_rm_rebate_detail>
    {
    }
}
