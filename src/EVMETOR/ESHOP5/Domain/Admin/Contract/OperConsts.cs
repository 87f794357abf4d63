namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    public static class OperConsts
    {
        /// <summary>系统管理员 (the administrator, who holds every right)</summary>
        public const string ADMIN_ID = "1001";
    }
}
