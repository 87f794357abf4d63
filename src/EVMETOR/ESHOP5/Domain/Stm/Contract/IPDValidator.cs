using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// The validator of the PD sheets (count batches); it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface IPDValidator : ISheetValidator<t_im_check_init, t_im_check_sum>
    {
    }
}
