using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员充值单 - 列表dto
    /// </summary>
    public class VFOrderDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 是否审核
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 应收金额
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 制单人
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 制单日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 确认人
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 会员
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 会员电话
        /// </summary>
        public string vip_tel { get; set; }

        /// <summary>
        /// 会员手机
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }
    }
}
