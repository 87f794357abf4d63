using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 门店要货单头DTO
    /// </summary> 
    public class KOMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 是否有效
        /// </summary>
        public Nullable<bool> isStop { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 发货区域编码
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 发货区域名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 订货员编码
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 订货员名称
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 地域审批标记
        /// </summary> 
        public string other_appr_flag { get; set; }

        /// <summary>
        /// 地域审批人
        /// </summary>
        public string other_appr_man { get; set; }

        /// <summary>
        /// 地域审批人名称
        /// </summary> 
        public string other_appr_manName { get; set; }

        /// <summary>
        /// 地域审批日期
        /// </summary>
        public Nullable<DateTime> other_appr_date { get; set; }

        /// <summary>
        /// 门店审批标记
        /// </summary>
        public string area_appr_flag { get; set; }

        /// <summary>
        /// 门店审批人
        /// </summary>
        public string area_appr_man { get; set; }

        /// <summary>
        /// 门店审批人名称
        /// </summary>  
        public string area_appr_manName { get; set; }

        /// <summary>
        /// 门店审批日期
        /// </summary>
        public Nullable<DateTime> area_appr_date { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 调入仓库编码
        /// </summary>
        public string db_no { get; set; }

        /// <summary>
        /// 原因代码
        /// </summary>
        public string reason_no { get; set; }

        /// <summary>
        /// 原因名称
        /// </summary>
        public string reason_name { get; set; }

        /// <summary>
        /// 单据审核状态
        /// </summary>
        public string audit_status { get; set; }
    }
}
