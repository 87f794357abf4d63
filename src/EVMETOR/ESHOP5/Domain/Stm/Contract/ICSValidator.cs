using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// The validator of the CS sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface ICSValidator : ISheetValidator<t_im_comb_split_master, t_im_comb_split_detail>
    {
    }
}
