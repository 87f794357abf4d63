/*
 * Reads member settings. IsVipManageByAreaActive turns the area of an area code or branch into a
 * quoted list of member type ids. UseProp reads the caption of a member property slot from the
 * active base code types.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// Member settings from t_sys_system, t_rm_vip_type and t_bd_basecode_type.
    /// </summary>
    public class VipSettingService : IVipSettingService
    {
        /// <summary>
        /// Marks member types that belong to every area; they are the fallback when an area has
        /// none of its own.
        /// </summary>
        private const string AllAreas = "ALL";
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public string IsVipManageByAreaActive(string operId, string branchNo, bool isArea, string areaNo)
        {
            // When the setting is not "1" (a missing setting reads as "0"), area management is off
            // and the result is empty.
            if (_sysSetting.GetSystemValByVarId("vip_manage_by_area", "0") != "1")
                return string.Empty;
            using (var repository = new EvmetorRepository())
            {
                string area = null;
                if (isArea)
                {
                    // An area operator's areaNo is used as given, without looking up any branch.
                    area = areaNo;
                }
                else if (!string.IsNullOrWhiteSpace(branchNo))
                {
                    string branch = branchNo.Trim();
                    area = repository.t_bd_branch_info.Where(e => e.branch_no == branch)
                        .Select(e => e.branch_clsno).FirstOrDefault();
                }
                area = area == null ? string.Empty : area.Trim();
                // Only the first two characters form the area, so "0305" becomes "03".
                area = area.Length > 2 ? area.Substring(0, 2) : area;
                List<string> types = area.Length == 0 ? new List<string>()
                    : repository.t_rm_vip_type.Where(t => t.branch_clsno != AllAreas && t.branch_clsno == area)
                        .Select(t => t.type_id).ToList();
                // If the area is blank or has no types of its own, the types marked ALL are used
                // instead.
                if (types.Count == 0)
                    types = repository.t_rm_vip_type.Where(t => t.branch_clsno == AllAreas).Select(t => t.type_id).ToList();
                // Each id is trimmed, its quotes are doubled and it is wrapped in quotes, so T1
                // and O'K give 'T1','O''K'; null ids are dropped.
                return string.Join(",", types.Where(t => t != null).Select(t => "'" + t.Trim().Replace("'", "''") + "'"));
            }
        }

        public bool UseProp(int index, ref string text)
        {
            if (index < 1 || index > 10)
                return false;
            // index % 10 maps 10 to V0 and 1 through 9 to V1 through V9.
            string typeNo = "V" + (index % 10);
            using (var repository = new EvmetorRepository())
            {
                // Only a type with use_flag "1" counts; when none is found, text keeps its old
                // value and false is returned.
                var type = repository.t_bd_basecode_type.Where(e => e.type_no == typeNo && e.use_flag == "1")
                    .Select(e => new { e.type_name }).FirstOrDefault();
                if (type == null)
                    return false;
                text = type.type_name;
                return true;
            }
        }
    }
}
