using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// The session of the current request: the operator who is logged in (GlobalContext.Gvar,
    /// which the program's start sets for each call).
    /// </summary>
    public class AppSession
    {
        private static readonly AppSession _instance = new AppSession();

        public static AppSession Instance
        {
            get { return _instance; }
        }

        /// <summary>The logged-in operator; OPER_ID is null when nobody is logged in.</summary>
        public SessionUser CurrentUser
        {
            get
            {
                var gvar = GlobalContext.Gvar;
                return new SessionUser { OPER_ID = gvar == null ? null : gvar.OperId, BRANCH_NO = gvar == null ? null : gvar.LoginBranchNo };
            }
        }
    }

    /// <summary>The operator of a session and the branch he logged in at.</summary>
    public class SessionUser
    {
        public string OPER_ID { get; set; }
        public string BRANCH_NO { get; set; }
    }
}
