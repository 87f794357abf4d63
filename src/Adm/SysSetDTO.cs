/*
 * Carries system variables as a list of id and value string pairs inside one entity DTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public class SysmSetDTO : BaseEntityDTO
    {
        public List<SysTemDTO> Sets { get; set; }
    }
    public class SysTemDTO
    {
        public string sys_var_id { get; set; }
        public string sys_var_value { get; set; }
    }
}
