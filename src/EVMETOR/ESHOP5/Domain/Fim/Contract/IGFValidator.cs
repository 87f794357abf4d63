using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Contract
{
    /// <summary>
    /// The validator of the GF sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface IGFValidator : ISheetValidator<t_fm_rebate_master, t_fm_rebate_detail>
    {
    }
}
