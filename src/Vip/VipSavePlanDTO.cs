using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// This is the top-up plan as edited in the back office. approve_flag uses "0" for unapproved,
    /// "1" for approved and "2" for stopped. branch_no is a comma-separated list of branch codes,
    /// and each one is saved as its own branch row. save_amt lists the top-up amount and bonus
    /// amount tiers. Both must be present when a plan is inserted. An end_date is stored as the
    /// last second of that day.
    /// </summary>
    public class VipSavePlanDTO : BaseEntityDTO
    {
        /// <summary>
        /// 方案代号
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 方案名称
        /// </summary>
        public string plan_name { get; set; }

        /// <summary>
        /// 审核标记
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? begin_date { get; set; }

        /// <summary>
        ///结束日期
        /// </summary>
        public DateTime? end_date { get; set; }

        /// <summary>
        /// 制单人名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 制单日期
        /// </summary>
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 确认人名称
        /// </summary>
        public string confirm_name { get; set; }

        /// <summary>
        /// 确认日期
        /// </summary>
        public DateTime? confirm_date { get; set; }

        /// <summary>
        /// 终止人名称
        /// </summary>
        public string stop_name { get; set; }

        /// <summary>
        /// 终止日期
        /// </summary>
        public DateTime? stop_date { get; set; }

        /// <summary>
        /// 会员类别
        /// </summary>
        public string vip_type { get; set; }

        /// <summary>
        /// 门店
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 充值赠送金额
        /// </summary>
        public List<VipSaveAmtDTO> save_amt { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string type_name { get; set; }
    }
}
