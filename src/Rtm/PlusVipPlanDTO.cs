/*
 * Carries plan data between the service and its callers. PlusVipPlanDTO holds one plan with four
 * optional gifts. Each gift has an on flag, a day value, a code, a display name, a stored row id
 * and a looked-up label. PlusVipPlanListDTO holds the fields of a list row, and PlusVipPlanGiftDTO
 * describes a single coupon.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// The gift fields form four groups: new coupon, monthly coupon, new bag and monthly bag.
    /// CreateDetails turns each group whose flag is set into one gift row, and a group's flow id of
    /// 0 means its row is not stored yet. In the memo, a new-buyer day value of 0 or less means an
    /// immediate gift, and a monthly value is a day of the month.
    /// </summary>
    public class PlusVipPlanDTO : BaseEntityDTO
    {
        /// <summary>
        /// Zero marks a plan that is not yet stored. CreateEntity then generates plus_no if it is
        /// empty.
        /// </summary>
        public decimal flow_id { get; set; }
        public string plus_no { get; set; }
        public string plus_name { get; set; }
        public decimal sale_price { get; set; }
        public int valid_days { get; set; }
        /// <summary>
        /// Matched against t_rm_vip_type.type_id. The list shows "ALL", in any letter case, as the
        /// all-levels label.
        /// </summary>
        public string vip_type { get; set; }
        public string dpfm_type { get; set; }
        public decimal return_rate { get; set; }
        public decimal source_price { get; set; }
        /// <summary>
        /// Only the exact value "1" adds the demo prefix to a generated memo.
        /// </summary>
        public string demo_flag { get; set; }
        /// <summary>
        /// When empty, a generated summary capped at 250 characters is stored instead.
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// BeforeModify copies a changed value to the plan's t_rm_vip_plusinfo rows.
        /// </summary>
        public decimal limit_consume { get; set; }

        /// <summary>
        /// 新会员赠送服务是否
        /// </summary>
        public bool new_flag { get; set; }
        /// <summary>
        /// 新会员送券服务天数
        /// </summary>
        public int new_date { get; set; }
        /// <summary>
        /// 赠送优惠券编号        
        /// </summary>
        public string new_cert_no { get; set; }
        /// <summary>
        /// 赠送优惠券名称        
        /// </summary>
        public string new_cert_name { get; set; }
        /// <summary>
        /// 固定会员赠送服务是否        
        /// </summary>
        public bool static_flag { get; set; }
        /// <summary>
        /// 固定会员送券服务天数        
        /// </summary>
        public int static_date { get; set; }
        /// <summary>
        /// 固定会员赠送优惠券编号        
        /// </summary>
        public string static_cert_no { get; set; }
        /// <summary>
        /// 固定会员赠送优惠券名称        
        /// </summary>
        public string static_cert_name { get; set; }
        /// <summary>
        /// 新会员券包服务是否        
        /// </summary>
        public bool new_bag_flag { get; set; }
        /// <summary>
        /// 新会员券包服务天数        
        /// </summary>
        public int new_bag_date { get; set; }
        /// <summary>
        /// 新购买会员送券包编号        
        /// </summary>
        public string new_certbag_no { get; set; }
        /// <summary>
        /// 新购买会员送券包编名称        
        /// </summary>
        public string new_certbag_name { get; set; }
        /// <summary>
        /// 固定会员券包服务是否        
        /// </summary>
        public bool static_bag_flag { get; set; }
        /// <summary>
        /// 固定会员券包服务天数        
        /// </summary>
        public int static_bag_date { get; set; }
        /// <summary>
        /// 固定会员赠送券包编号        
        /// </summary>
        public string static_certbag_no { get; set; }
        /// <summary>
        /// 固定会员赠送券包编名称        
        /// </summary>
        public string static_certbag_name { get; set; }
        /// <summary>
        /// 会员等级
        /// </summary>
        public string vip_type_name { get; set; }
        
        /// <summary>
        /// 新会员赠送服务流水        
        /// </summary>
        public decimal new_flow_id { get; set; }
        /// <summary>
        /// 固定会员赠送服务流水        
        /// </summary>
        public decimal static_flow_id { get; set; }
        /// <summary>
        /// 新会员券包服务流水        
        /// </summary>
        public decimal new_bag_flow_id { get; set; }
        /// <summary>
        /// 固定会员券包服务流水        
        /// </summary>
        public decimal static_bag_flow_id { get; set; }

        /// <summary>
        /// 新会员优惠券的券类型        
        /// </summary>
        public string new_cert_type { get; set; }
        /// <summary>
        /// 固定会员优惠券的券类型        
        /// </summary>
        public string static_cert_type { get; set; }
        /// <summary>
        /// 新会员券包的券类型        
        /// </summary>
        public string new_certbag_type { get; set; }
        /// <summary>
        /// 固定会员券包的券类型        
        /// </summary>
        public string static_certbag_type { get; set; }
    }

    public class PlusVipPlanListDTO : BaseEntityDTO
    {
        public decimal flow_id { get; set; }
        public String plus_no { get; set; }
        public string plus_name { get; set; }
        public decimal sale_price { get; set; }        
        public int valid_days { get; set; }
        /// <summary>
        /// Holds the level's display name, not its id, as filled by the list query.
        /// </summary>
        public string vip_type { get; set; }
        /// <summary>
        /// True when any new-buyer gift row exists, coupon or bag. static_flag works the same way
        /// for monthly gift rows.
        /// </summary>
        public bool new_flag { get; set; }
        public bool static_flag { get; set; }
        public string demo_flag { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// Delete sets this to "1" and keeps the row.
        /// </summary>
        public string stop_flag { get; set; }
    }

    public class PlusVipPlanGiftDTO : BaseEntityDTO
    {
        public string cert_code { get; set; }
        public string cert_name { get; set; }
        /// <summary>
        /// Nullable, so a coupon can come without an amount.
        /// </summary>
        public decimal? cert_amt { get; set; }
        public string cert_type { get; set; }
    }
}
