using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Form data for one coupon plan, together with its coupon detail lines.
    /// </summary>
    public class JDPlanDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// 方案编码
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        public string plan_name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string plan_memo { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime begin_date { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime end_date { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string vip_type { get; set; }

        /// <summary>
        /// vip_type_name
        /// </summary>
        public string vip_type_name { get; set; }

        /// <summary>
        /// 发行门店
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// branch_name
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 审核标志
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// 是否已审核
        /// </summary>
        public bool is_approve { get; set; }

        /// <summary>
        /// 是否已终止
        /// </summary>
        public bool is_stop { get; set; }
        /// <summary>
        /// 终止日期
        /// </summary>
        public DateTime? stop_date { get; set; }

        /// <summary>
        /// 终止人
        /// </summary>
        public string stop_man { get; set; }

        /// <summary>
        /// 终止人姓名
        /// </summary>
        public string stop_man_name { get; set; }

        /// <summary>
        /// 录入人
        /// </summary>
        public string oper_man { get; set; }

        /// <summary>
        /// 录入人姓名
        /// </summary>
        public string oper_man_name { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? confirm_date { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 审核人姓名
        /// </summary>
        public string confirm_man_name { get; set; }

        /// <summary>
        /// 录入日期
        /// </summary>
        public DateTime oper_date { get; set; }

        /// <summary>
        /// These are the coupon lines that CreateDetailsForCert turns into rows for this plan.
        /// </summary>
        public List<JDPlanDetailForCert> DetailsForCert { get; set; }
    }

    /// <summary>
    /// One coupon line of a plan. When it is saved, only cert_code and send_num are kept, together
    /// with the plan number.
    /// </summary>
    public class JDPlanDetailForCert
    {
        /// <summary>
        ///方案明细签名
        /// </summary>
        public decimal flow_id { get; set; }

        /// <summary>
        /// 方案编码
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 优惠券领取ID
        /// </summary>
        public string time_guid { get; set; }

        /// <summary>
        /// 优惠券编码
        /// </summary>
        public string cert_code { get; set; }

        /// <summary>
        /// 优惠券类型
        /// </summary>
        public string cert_type { get; set; }

        /// <summary>
        /// 优惠券面值
        /// </summary>
        public decimal cert_facevalue { get; set; }

        /// <summary>
        /// 发放数
        /// </summary>
        public int send_num { get; set; }

        /// <summary>
        /// 预计天数
        /// </summary>
        public int pre_day { get; set; }
    }
}
