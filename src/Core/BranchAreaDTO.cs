using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// A node of the branch area tree (t_bd_branch_area): id, display name and parent id.
    /// </summary>
    [Serializable]
    public class BranchAreaDTO
    {
        /// <summary>区域编码</summary>
        public string id { get; set; }

        /// <summary>显示名称</summary>
        public string name { get; set; }

        /// <summary>上级区域编码</summary>
        public string pid { get; set; }
    }
}
