namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// Checks an area operator's login at a branch.
    /// </summary>
    public interface ILogInAreaService
    {
        /// <summary>
        /// As ILogInService.Authentication; the operator must be an area operator and the branch
        /// must be the head office or belong to their area.
        /// </summary>
        AuthResult Authentication(string uId, string uPwd, string branch);
    }
}
