using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// One item line of a business sheet: the sheet line plus the item, quantity, price and tax
    /// columns every business sheet shows.
    /// </summary>
    [Serializable]
    public class BaseBusinessDetailDTO : BaseSheetDetailDTO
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

        /// <summary>商品条码</summary>
        public string item_barcode { get; set; }

        /// <summary>条码</summary>
        public string barcode { get; set; }

        /// <summary>规则条码</summary>
        public string rule_barcode { get; set; }

        /// <summary>库存类型</summary>
        public string stock_type { get; set; }

        /// <summary>商品类型（组合、拆分、普通）</summary>
        public string combine_sta { get; set; }

        /// <summary>日清标记</summary>
        public string day_clean { get; set; }

        /// <summary>备注</summary>
        public string memo { get; set; }

        /// <summary>包装因子</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? spec { get; set; }

        /// <summary>数量</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? real_qty { get; set; }

        /// <summary>箱数</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? large_qty { get; set; }

        /// <summary>件数</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? qty { get; set; }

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

        /// <summary>金额</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sub_amt { get; set; }

        /// <summary>售价金额</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_amt { get; set; }

        /// <summary>成本金额</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? cost_amt { get; set; }

        /// <summary>价额</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? price_amt { get; set; }

        /// <summary>售价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? price_sale { get; set; }

        /// <summary>税率</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? tax { get; set; }

        /// <summary>税额</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? tax_amt { get; set; }

        /// <summary>扣率</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? num1 { get; set; }

        /// <summary>调整后进价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? r_price { get; set; }

        /// <summary>调整后售价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? r_sale_price { get; set; }

        /// <summary>调整后毛利率</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? r_rate { get; set; }

        /// <summary>上次进价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? up_price { get; set; }

        /// <summary>上次售价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? up_sale_price { get; set; }

        /// <summary>上次毛利率</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? up_rate { get; set; }

        /// <summary>上次调价日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? up_date { get; set; }

        /// <summary>建议售价</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? rp_price { get; set; }

        /// <summary>建议毛利率</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? rp_rate { get; set; }

        /// <summary>建议金额</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? rp_amt { get; set; }

        /// <summary>进价毛利率</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? p_rate { get; set; }

        /// <summary>促销毛利率</summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? pro_rate { get; set; }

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
    }
}
