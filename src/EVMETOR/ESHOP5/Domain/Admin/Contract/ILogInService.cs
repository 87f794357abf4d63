namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// Checks an operator's login.
    /// </summary>
    public interface ILogInService
    {
        /// <summary>Operator id and password; the operator must not be blocked.</summary>
        AuthResult Authentication(string uId, string uPwd, bool isMobile = false);

        /// <summary>As Authentication, for the administration login, which only super operators pass.</summary>
        AuthResult AuthenticationForAdmLogin(string uId, string uPwd);

        /// <summary>
        /// An operator bound to machines (t_sys_operator_mac) may only log in from one of them.
        /// </summary>
        AuthResult CheckLocalMac(AuthResult authResult, string mac);
    }
}
