namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// 角色与权限关联关系
    /// </summary>
    public enum RoleGrant : int
    {
        /// <summary>
        /// 查看租户信息
        /// </summary>
        TenantInfo = 1,
        /// <summary>
        /// 操作员绑定账户
        /// </summary>
        OperatorBindAccount = 2,
        /// <summary>
        /// 修改自己密码
        /// </summary>
        ModifyPassword = 4,
        /// <summary>
        /// 操作员管理
        /// </summary>
        OperatorManager = 8,
        /// <summary>
        /// 角色管理
        /// </summary>
        RoleManager = 16,
        /// <summary>
        /// 门店管理
        /// </summary>
        BranchManager = 32,
        /// <summary>
        /// POS客户端管理
        /// </summary>
        PosClientManager = 64,
        /// <summary>
        /// 查看关键数据
        /// </summary>
        CriticalData = 128,
        /// <summary>
        /// 操作员上传头像
        /// </summary>
        UploadHeadPortrait = 256
    }
}
