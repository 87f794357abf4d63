using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Contract
{
    /// <summary>
    /// The validator of the YD sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface IYDValidator : ISheetValidator<t_pm_sheet_master, t_pm_sheet_detail>
    {
    }
}
