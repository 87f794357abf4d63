namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Base of the services whose screens are one editable grid that they save and approve
    /// themselves (the communication sheets, batch recharge). They reach the database through
    /// Repository and read the print and query settings through SysSettingSrv, both inherited
    /// from BaseAppService.
    /// </summary>
    public abstract class BaseGridAppService : BaseAppService
    {
    }
}
