namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>Fixed identities the data-right checks compare with.</summary>
    public static class ProjectContent
    {
        /// <summary>The administrator, never limited by branch or data rights.</summary>
        public const string ADMIN_USER_ID = "1001";

        /// <summary>The head office branch.</summary>
        public const string HEADQUARTERS_BRANCH_NO = "0000";
    }

    /// <summary>Same identities, under the name the wholesale reports use.</summary>
    public static class GlobalMgr
    {
        /// <summary>The administrator (super user).</summary>
        public const string SuperUserCode = ProjectContent.ADMIN_USER_ID;
    }
}
