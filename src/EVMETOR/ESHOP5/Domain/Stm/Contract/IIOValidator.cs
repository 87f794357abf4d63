using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// The validator of the IO sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface IIOValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }
}
