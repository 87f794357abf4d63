namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// The menus an operator may open, with the operator's super flag; the same rights as
    /// OperGrantService.
    /// </summary>
    public class MenuInfoService : OperGrantService
    {
    }
}
