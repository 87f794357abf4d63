using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Contract
{
    /// <summary>
    /// The validator of the TY sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface ITYValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }
}
