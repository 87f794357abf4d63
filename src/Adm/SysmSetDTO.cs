/*
 * Carries a list of system variables, each an id and value string pair, in a property backed by a
 * private field, alongside whatever BaseEntityDTO supplies.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public class SysmSetDTO : BaseEntityDTO
    {
        private List<SysTemDTO> _sets;
        public List<SysTemDTO> Sets
        {
            get
            {
                return _sets;
            }
            set
            {
                _sets = value;
            }
        }
    }
    public class SysTemDTO
    {
        public string sys_var_id { get; set; }
        public string  sys_var_value { get; set; }
    }
}
