using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 外卖订单查询 报表
    /// </summary>
    public class RptTakeOutQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string order_no { get; set; }

        /// <summary>
        /// 账单号
        /// </summary>
        public string bill_no { get; set; }

        /// <summary>
        /// 订单状态
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// 订单状态说明
        /// </summary>
        public string stateDesc { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 联系人
        /// </summary>
        public string contact { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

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
        /// 送餐时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? send_date { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 送餐地址
        /// </summary>
        public string address { get; set; }

        /// <summary>
        /// 退单原因
        /// </summary>
        public string back_reason { get; set; }

        /// <summary>
        /// 订单备注
        /// </summary>
        public string vch_memo { get; set; }

        /// <summary>
        /// 是否支付
        /// </summary>
        public string payflag { get; set; }

        /// <summary>
        /// 是否支付说明
        /// </summary>
        public string payflagDesc { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_mode { get; set; }

        /// <summary>
        /// 支付单号
        /// </summary>
        public string payno { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string note { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }
    }
}
