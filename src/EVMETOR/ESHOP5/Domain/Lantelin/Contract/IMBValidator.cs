using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Lantelin.Contract
{
    /// <summary>
    /// The validator of the MB sheets; it adds nothing to the sheet-validator contract.
    /// </summary>
    public interface IMBValidator : ISheetValidator<t_ms_sheet_master, t_ms_sheet_detail>
    {
    }
}
