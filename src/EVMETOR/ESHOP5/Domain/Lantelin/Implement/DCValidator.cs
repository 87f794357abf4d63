using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;

namespace EVMETOR.ESHOP5.Domain.Lantelin.Implement
{
    /// <summary>
    /// 盘点单 (DC): the same count sheet rules and batch input check as the CR count sheet.
    /// </summary>
    public class DCValidator : CRValidator, IDCValidator
    {
    }
}
