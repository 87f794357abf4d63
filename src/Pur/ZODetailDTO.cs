using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// One line of a requisition or order. Most amounts and dates are nullable, so a missing value
    /// comes through as null and not as zero.
    /// </summary>
    public class ZODetailDTO : Core.BaseBusinessDetailDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }
        /// <summary>
        /// 发货数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public System.DateTime? produce_date { get; set; }
        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public System.DateTime? valid_date { get; set; }
        /// <summary>
        /// 位置编号
        /// </summary>
        public string place_no { get; set; }
        /// <summary>
        /// 位置名称
        /// </summary>
        public string place_name { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 包装比
        /// </summary>
        public int? package_ratio { get; set; }
        /// <summary>
        /// 进价金额
        /// </summary>
        public decimal? in_amt { get; set; }
        /// <summary>
        /// 原价
        /// </summary>
        public decimal? orgi_price { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 建议申购量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_large_qty { get; set; }
        /// <summary>
        /// 可申购量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_real_qty { get; set; }

        /// <summary>
        /// 申购金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_price { get; set; }

        /// <summary>
        /// 申购数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_send_qty { get; set; }

        /// <summary>
        /// 分类号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_supcust { get; set; }
        /// <summary>
        /// 主供应商名称
        /// </summary>
        public string main_supcustname { get; set; }
        /// <summary>
        /// 箱装量
        /// </summary>
        public string box_conn_qty { get; set; }
        /// <summary>
        /// 平均进货毛利
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// 有效天数
        /// </summary>
        public decimal? valid_days { get; set; }
    }
}
