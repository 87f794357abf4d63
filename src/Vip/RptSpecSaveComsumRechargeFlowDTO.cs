using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row of the flow report for special-purpose recharges. Amount fields are nullable so that
    /// a missing value stays empty. ope_date is written to JSON through EvmetorDateTimeConverter
    /// rather than the serializer's default format.
    /// </summary>
    public class RptSpecSaveComsumRechargeFlowDTO : BaseReportDTO
    {
        /// <summary>
        /// 网点号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 网点名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 会员卡类名
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 会员号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 操作网点号
        /// </summary>
        public string oper_branch_no { get; set; }
        /// <summary>
        /// 操作网点名称
        /// </summary>
        public string oper_branch_name { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? consum_amt { get; set; }
        /// <summary>
        /// pay_way has no description here. It is kept as the raw stored value.
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 汇率
        /// </summary> 
        public decimal? rate { get; set; }
        /// <summary>
        /// 消费赠券抵扣金额
        /// </summary>
        public decimal? real_amt { get; set; }
        /// <summary>
        /// 销售人员工号+姓名
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 操作摘要
        /// </summary>
        public string oper_des { get; set; }
        /// <summary>
        /// 操作员号
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? ope_date { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 交易备注
        /// </summary>
        public string memo { get; set; }
    }
}
