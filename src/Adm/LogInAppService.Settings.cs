using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public partial class LogInAppService
    {
        /// <summary>
        /// The settings row of the given sys_var_id, or null when there is none.
        /// </summary>
        private t_sys_system GetSystemSettingByVarId(string varId)
        {
            return _rep.t_sys_system.FirstOrDefault(e => e.sys_var_id == varId);
        }
    }
}
