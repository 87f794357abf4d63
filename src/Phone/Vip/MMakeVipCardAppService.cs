/*
 * Looks up a system parameter by id in t_sys_system, and falls back to a default when the value is
 * missing or empty.
 */
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    public class MMakeVipCardAppService : BaseAppService
    {
        #region 获取系统参数值
        /// <summary>
        /// 获取系统自定义参数值
        /// </summary>
        /// <param name="varId">参数Id</param>
        /// <param name="defaultVal">参数默认值</param>
        /// <returns></returns>
        public string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            var info = Repository.t_sys_system.FirstOrDefault(e =>e.sys_var_id == varId);
            // Never returns null: with an empty stored value and defaultVal "7" the result is "7",
            // and with no default it is string.Empty.
            if (info != null && !string.IsNullOrEmpty(info.sys_var_value)) return info.sys_var_value;
            else if (string.IsNullOrEmpty(defaultVal)) return string.Empty;
            else return defaultVal;
        }

        #endregion
    }
}
