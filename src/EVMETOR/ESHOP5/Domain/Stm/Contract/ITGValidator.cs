using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// The validator of the TG sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface ITGValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }
}
