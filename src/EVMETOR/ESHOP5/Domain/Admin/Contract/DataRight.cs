using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// One item data right of an operator: its kind and the brand or class codes it grants.
    /// </summary>
    public class DataRight
    {
        public DataRight()
        {
            typeList = new List<string>();
        }

        public DataRightType dataRightType { get; set; }

        /// <summary>
        /// The granted codes (t_sys_oper_data_grant.data_no, trimmed); empty for All.
        /// </summary>
        public List<string> typeList { get; set; }
    }
}
