/*
 * Carries one detail row of the order document, adding sale, shipped-quantity, production-date,
 * barcode, purchaser, packaging and wholesale-price fields to the inherited detail fields. Decimal
 * and date properties marked with the project converters are written and read through those
 * converters by Json.NET. package_ratio, purchase_spec and pf_price carry no converter attribute,
 * so they use Json.NET's default handling.
 */
using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

/// <summary>
/// 预定单
/// </summary>
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货单明细DTO
    /// </summary>
    public class YXDetailDTO : BaseBusinessDetailDTO
    {

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }//销售价
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }//销售额

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }//已发数量
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }//生产日期

        public string item_barcode { get; set; }//国际码
        public string stock_type { get; set; }//库存类型
        public string place_no { get; set; }//采购员
        public string place_name { get; set; }//采购员
        public string product_area { get; set; }//产地
        public string item_brandname { get; set; }//商品品牌名称
        public string item_clsname { get; set; }//商品类别名称

        /// <summary>
        /// package_ratio is an integer while purchase_spec is a decimal, so only the specification
        /// can hold a fractional value; both are nullable and stay null when the JSON omits them.
        /// </summary>
        public int? package_ratio { get; set; }//包装率
        public decimal? purchase_spec { get; set; }//包装规格

        public decimal? pf_price { get; set; }//批发价
    }
}
