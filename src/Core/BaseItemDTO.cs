using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// An item as the business sheets offer it for selection, scan and import, with the stock,
    /// price and tax of the branch it is looked up for.
    /// </summary>
    [Serializable]
    public class BaseItemDTO : BaseEntityDTO
    {
        /// <summary>商品编码</summary>
        public string item_no { get; set; }

        /// <summary>商品名称</summary>
        public string item_name { get; set; }

        /// <summary>货号</summary>
        public string item_subno { get; set; }

        /// <summary>规格</summary>
        public string item_size { get; set; }

        /// <summary>单位</summary>
        public string unit_no { get; set; }

        /// <summary>助记码</summary>
        public string item_rem { get; set; }

        /// <summary>主供应商</summary>
        public string item_supcust { get; set; }

        /// <summary>供应商编码</summary>
        public string supply_no { get; set; }

        /// <summary>库存类型</summary>
        public string stock_type { get; set; }

        /// <summary>商品类型（组合、拆分、普通）</summary>
        public string combine_sta { get; set; }

        /// <summary>货位编码</summary>
        public string place_no { get; set; }

        /// <summary>货位名称</summary>
        public string place_name { get; set; }

        /// <summary>包装因子</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? spec { get; set; }

        /// <summary>采购规格</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? purchase_spec { get; set; }

        /// <summary>数量</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? real_qty { get; set; }

        /// <summary>箱数</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? large_qty { get; set; }

        /// <summary>配送数量</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }

        /// <summary>库存数量</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? stock_qty { get; set; }

        /// <summary>单价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? price { get; set; }

        /// <summary>商品进价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? item_price { get; set; }

        /// <summary>成本价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? cost_price { get; set; }

        /// <summary>商品成本</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? item_cost { get; set; }

        /// <summary>移动加权平均成本</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_cost { get; set; }

        /// <summary>有效进价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? valid_price { get; set; }

        /// <summary>金额</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sub_amt { get; set; }

        /// <summary>售价金额</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_amt { get; set; }

        /// <summary>成本金额</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? cost_amt { get; set; }

        /// <summary>售价合计</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }

        /// <summary>平均毛利率</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        /// <summary>税率</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? tax { get; set; }

        /// <summary>税额</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? tax_amt { get; set; }

        /// <summary>进项税率</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? purchase_tax { get; set; }

        /// <summary>保质期（天）</summary>
        public decimal? valid_days { get; set; }

        /// <summary>建档日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? build_date { get; set; }

        /// <summary>商品属性1</summary>
        public string pro_code1 { get; set; }

        /// <summary>商品属性2</summary>
        public string pro_code2 { get; set; }

        /// <summary>商品属性3</summary>
        public string pro_code3 { get; set; }

        /// <summary>商品属性4</summary>
        public string pro_code4 { get; set; }

        /// <summary>商品属性5</summary>
        public string pro_code5 { get; set; }

        /// <summary>商品属性6</summary>
        public string pro_code6 { get; set; }

        /// <summary>商品属性7</summary>
        public string pro_code7 { get; set; }

        /// <summary>商品属性8</summary>
        public string pro_code8 { get; set; }

        /// <summary>商品属性9</summary>
        public string pro_code9 { get; set; }

        /// <summary>
        /// The item's other rows (number and item type), when the lookup gives them: the item-type
        /// filter of a scan keeps the item only when one of them has its number and the type asked for.
        /// </summary>
        public System.Collections.Generic.List<InnerItemInfo> itemOtherInfo { get; set; }
    }
}
