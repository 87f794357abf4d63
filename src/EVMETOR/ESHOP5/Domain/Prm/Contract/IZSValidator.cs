using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Prm.Contract
{
    /// <summary>
    /// The validator of the ZS sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface IZSValidator : ISheetValidator<t_rm_vipmmzs_master, t_rm_vipmmzs_detail>
    {
    }
}
