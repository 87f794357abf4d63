using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// Result of a login from the mobile app. These are public fields, not properties;
    /// Newtonsoft.Json still serializes them by default.
    /// </summary>
    public class ValidAndroidRetDTO
    {
        /// <summary>
        /// -1失败，1成功，2密码过期
        /// </summary>
        public int statu;
        public string message;
        /// <summary>
        /// 登录营业部编码
        /// </summary>
        public string loginBranchNo;
        /// <summary>
        /// 操作员编号
        /// </summary>
        public string operId;
        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string operName;
        /// <summary>
        /// 门户网站菜单列表
        /// </summary>
        public List<OperationRights> menuList;

    }
}
