/*
 * A purchase order line as a flat carrier on top of BaseBusinessDetailDTO: the line's quantities
 * and prices, the item's class, brand, place and supplier, its licence files and its dates. It
 * holds no logic; the numbers are nullable, so a value the query does not give stays null rather
 * than 0, and the two dates pass through EvmetorDateTimeConverter in JSON.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单 (PO) 明细: a line of t_pm_sheet_detail with the item's class, brand, place and
    /// supplier, the ordered and free quantities and the sale value of the line.
    /// </summary>
    public class PODetailDTO : BaseBusinessDetailDTO
    {
        public string item_englishname { get; set; }
        public string measure_flag { get; set; }
        /// <summary>箱规</summary>
        public decimal? purchase_spec { get; set; }
        /// <summary>成本价</summary>
        public decimal? avg_cost { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string product_area { get; set; }
        public string box_conn_qty { get; set; }
        /// <summary>换算系数</summary>
        public int? package_ratio { get; set; }
        /// <summary>订货数量</summary>
        public decimal? order_qty { get; set; }
        /// <summary>赠送数量</summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// Set as given; nothing here works it out from send_qty and a price.
        /// </summary>
        public decimal? send_amt { get; set; }
        /// <summary>原价</summary>
        public decimal? orgi_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? vip_price { get; set; }
        /// <summary>零售金额</summary>
        public decimal? sale_total { get; set; }
        /// <summary>未税收入额</summary>
        public decimal? untaxed_income { get; set; }
        /// <summary>差价 (零售金额 - 采购金额)</summary>
        public decimal? difference_price { get; set; }
        /// <summary>平均毛利率</summary>
        public decimal? avg_rate { get; set; }
        /// <summary>批发价</summary>
        public decimal? pf_price { get; set; }
        /// <summary>
        /// The po_ fields are values in their own right beside order_qty, send_qty and the prices;
        /// nothing in this type ties them together.
        /// </summary>
        public decimal? po_large_qty { get; set; }
        public decimal? po_real_qty { get; set; }
        public decimal? po_price { get; set; }
        public decimal? po_send_qty { get; set; }
        /// <summary>到货数量</summary>
        public decimal? come_num { get; set; }
        public string place_no { get; set; }
        public string place_name { get; set; }
        /// <summary>
        /// The supplier code is supcust_no here, where the master sheets use sup_no.
        /// </summary>
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        /// <summary>证照文件</summary>
        public string licence { get; set; }
        /// <summary>
        /// Named licenceType here but licence_type in PIDetailLicenceDTO, so code that moves values
        /// between the two must name each.
        /// </summary>
        public string licenceType { get; set; }
        /// <summary>
        /// produce_date and valid_date are both set as given; nothing here works valid_date out
        /// from produce_date and valid_days.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>保质期 (天)</summary>
        public decimal? valid_days { get; set; }
    }
}
