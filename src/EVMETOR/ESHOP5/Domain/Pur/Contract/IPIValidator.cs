using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Pur.Contract
{
    /// <summary>
    /// The validator of the PI sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface IPIValidator : ISheetValidator<t_pm_sheet_master, t_pm_sheet_detail>
    {
    }
}
