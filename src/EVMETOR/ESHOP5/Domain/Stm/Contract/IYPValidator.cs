using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// The validator of the YP sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface IYPValidator : ISheetValidator<t_im_checkrecord_master, t_im_checkrecord_detail>
    {
    }
}
