using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// A branch as the branch pickers of the sheets list it.
    /// </summary>
    [Serializable]
    public class BranchDTO
    {
        /// <summary>机构编码</summary>
        public string id { get; set; }

        /// <summary>机构名称</summary>
        public string name { get; set; }

        /// <summary>负责人</summary>
        public string man { get; set; }

        /// <summary>电话</summary>
        public string tel { get; set; }

        /// <summary>所属申请机构编码</summary>
        public string apply_branch_no { get; set; }

        /// <summary>所属申请机构名称</summary>
        public string apply_branch_name { get; set; }

        /// <summary>机构类别（区域）编码</summary>
        public string branch_clsno { get; set; }

        /// <summary>机构名称（与 name 相同，供按列名取值的调用方使用）</summary>
        public string branch_name { get; set; }

        /// <summary>区域编码</summary>
        public string areaId { get; set; }

        /// <summary>区域名称</summary>
        public string areaName { get; set; }

        /// <summary>类别编码</summary>
        public string categoryId { get; set; }

        /// <summary>类别名称</summary>
        public string categoryName { get; set; }
    }
}
