using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员充值单 - 主表dto
    /// </summary>
    public class VFMasterDTO: BaseSheetMasterDTO
    {
        /// <summary>
        /// 是否审核
        /// </summary>
        public bool isApproved { get; set; }

        /// <summary>
        /// 是否审核
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 门店
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 确认人
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 确认人名称
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 工作日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 支付时间
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 收银员
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 收银员名称
        /// </summary>
        public string order_manName { get; set; }
    }
}
