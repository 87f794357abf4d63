using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 券包销售付款流水 报表
    /// </summary>
    public class RptPayFlowCertBagDTO : BaseReportDTO
    {
        /// <summary>
        /// 交易号
        /// </summary>
        public string com_no { get; set; }

        /// <summary>
        /// 行号
        /// </summary>
        public decimal? flow_id { get; set; }

        /// <summary>
        /// 小票号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// 币种
        /// </summary>
        public string coin_no { get; set; }

        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? coin_rate { get; set; }

        /// <summary>
        /// 付款金额
        /// </summary>
        public decimal? pay_amount { get; set; }

        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amount { get; set; }

        /// <summary>
        /// 付款卡号
        /// </summary>
        public string pay_card { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 操作员编码
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 充值方式
        /// </summary>
        public string memoCard { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 区域编码
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        public string voucher_no { get; set; }
    }
}
