/*
 * Holds one detail row of a business sheet, adding price, quantity, amount, production and expiry
 * dates, brand, category and supplier fields to BaseBusinessDetailDTO. Its nullable decimals are
 * read and written through EvmetorDecimalConverter and its dates through
 * EvmetorDateTimeYMDConverter, so their JSON form comes from those converters rather than the
 * Newtonsoft.Json defaults.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 退货单明细
    /// </summary>
    public class ZIDetailDTO: EVMETOR.ESHOP5.Application.Core.BaseBusinessDetailDTO
    {
        /// <summary>
        /// 退货测试覆盖，否则jqgrid需要多一次处理
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { set; get; }
        /// <summary>
        /// Nothing here derives this total from sale_price and a quantity; it holds whatever value
        /// is set or deserialized.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { set; get; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { set; get; } //采购数量
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_amt { set; get; }

        /// <summary>
        /// 这个用于 单位、价格设置 初始化的时候传入，解决 merge 传参调用方法中无法设置 spect.sale_price
        /// 因为采购单上是  orgi_price  ，主方法需要将此传递给子方法来调用 用的是根据箱规反算的 sale_price
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_price { get; set; }

        /// <summary>
        /// 商品生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public System.DateTime? produce_date { get; set; }

        /// <summary>
        /// 商品有效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public System.DateTime? valid_date { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 自定义品牌编号
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// An integer with no converter, so Newtonsoft.Json reads and writes it in its default
        /// form.
        /// </summary>
        public int? package_ratio { get; set; }

        public string item_clsname { set; get; }
        public string item_clsno { set; get; }

        /// <summary>
        /// These two supplier fields sit alongside item_supcust and are filled independently of it.
        /// </summary>
        public string supcust_no { get; set; }
        public string sup_name { get; set; }

        public string item_supcust { set; get; }

        /// <summary>
        /// Not nullable, so it reads 0 when absent from the input.
        /// </summary>
        public decimal valid_price { set; get; }
        public decimal? valid_days { set; get; }
    }
}
