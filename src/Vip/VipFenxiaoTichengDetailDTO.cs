using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{

    /// <summary>
    /// Header of one referral-commission plan, with its apply, approve and stop trail. The trail
    /// dates are nullable, so null means that step has not happened yet.
    /// </summary>
    public class VipFenxiaoTichengDetailDTO : Core.BaseEntityDTO
    {
        /// <summary>
        /// 方案编号
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        public string plan_name { get; set; }

        /// <summary>
        /// 方案叙事
        /// </summary>
        public string plan_memo { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public System.DateTime? begin_date { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public System.DateTime? end_date { get; set; }

        /// <summary>
        /// 客户类型
        /// </summary>
        public string vip_type { get; set; }

        /// <summary>
        /// 客户类型名称
        /// </summary>
        public string vip_type_name { get; set; }

        /// <summary>
        /// 推送类型
        /// </summary>
        public string push_type { get; set; }

        /// <summary>
        /// 推送方式
        /// </summary>
        public string push_way { get; set; }

        /// <summary>
        /// 申请人
        /// </summary>
        public string oper_man { get; set; }

        /// <summary>
        /// 申请人姓名
        /// </summary>
        public string oper_man_name { get; set; }

        /// <summary>
        /// 申请日期
        /// </summary>
        public System.DateTime? oper_date { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 审核人姓名
        /// </summary>
        public string confirm_man_name { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        public System.DateTime? confirm_date { get; set; }

        /// <summary>
        /// 终止人
        /// </summary>
        public string stop_man { get; set; }

        /// <summary>
        /// 终止人姓名
        /// </summary>
        public string stop_man_name { get; set; }

        /// <summary>
        /// 终止日期
        /// </summary>
        public System.DateTime? stop_date { get; set; }


        /// <summary>
        /// The card-sharing flag is held as text, not bool, so compare it by its stored string
        /// value.
        /// </summary>
        public string share_cardid_flag { get; set; }

        /// <summary>
        /// This list has no initializer and stays null until assigned, so check it for null before
        /// iterating the plan's codes.
        /// </summary>
        public List<VipFenxiaoTichengCodeDTO> detail { get; set; }

    }

 
}
