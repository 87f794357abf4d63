using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.ENUM;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 服务业务
    /// </summary>
    public class ServiceInfoDTO : BaseEntityDTO
    {
        /// <summary>
        /// The branch list starts empty so callers can add to it without a null check.
        /// </summary>
        public ServiceInfoDTO()
        {
            branches = new List<ServiceInfoBranchDTO>();
        }
        /// <summary>
        /// 服务编码
        /// </summary>
        public string service_id { get; set; }
        /// <summary>
        /// 服务名称
        /// </summary>
        public string service_name { get; set; }
        /// <summary>
        /// 服务分组
        /// </summary>
        public string group_id { get; set; }
        /// <summary>
        /// 服务状态
        /// </summary>
        public string service_status { get; set; }
        /// <summary>
        /// 服务形象图片
        /// </summary>
        public string service_pic { get; set; }
        /// <summary>
        /// 图片base64字符串
        /// </summary>
        public string pic_base64 { get; set; }
        /// <summary>
        /// 服务描述
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 操作机构
        /// </summary>
        public string mk_branch_no { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 跟单机构列表
        /// </summary>
        public List<ServiceInfoBranchDTO> branches { get; set; }

    }
    /// <summary>
    /// 服务业务机构
    /// </summary>
    public class ServiceInfoBranchDTO
    {
        /// <summary>
        /// Links one branch to one service; branch_name is carried for display.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string service_id { get; set; }
    }
}
