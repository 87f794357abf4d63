using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Pur.Contract
{
    /// <summary>
    /// The validator of the ZI sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface IZIValidator : ISheetValidator<t_zm_sheet_master, t_zm_sheet_detail>
    {
    }
}
