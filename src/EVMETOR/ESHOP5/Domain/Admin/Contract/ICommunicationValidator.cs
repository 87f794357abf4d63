using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The validator of the member communication sheets (plans and registrations); the same
    /// checks as any sheet validator.
    /// </summary>
    public interface ICommunicationValidator<TMaster, TDetail> : ISheetValidator<TMaster, TDetail>
    {
    }
}
