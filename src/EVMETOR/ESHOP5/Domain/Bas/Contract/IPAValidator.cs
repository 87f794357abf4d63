/*
 * Validator contract for price-auto sheets; adds nothing beyond ISheetValidator.
 */
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Bas.Contract
{
    public interface IPAValidator : ISheetValidator<t_pc_price_auto_master, t_pc_price_auto_detail>
    {
    }
}
