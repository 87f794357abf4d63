using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 寄存商品剩余数量 报表
    /// </summary>
    public class RptLuggageQueryQtyDTO : BaseReportDTO
    {
        /// <summary>
        /// 寄存单号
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
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 剩余数量
        /// </summary>
        public decimal? limit_qty { get; set; }

        /// <summary>
        /// 操作员编码
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 最后提货日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? last_pick_date { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string cust_name { get; set; }

        /// <summary>
        /// 客户电话
        /// </summary>
        public string cust_tel { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 原寄存单号
        /// </summary>
        public string other2 { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 自编码
        /// </summary>
        public string item_subno { get; set; }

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
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 营业员编码
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// 营业员名称
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// 商品串码
        /// </summary>
        public string item_sn { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
    }
}
