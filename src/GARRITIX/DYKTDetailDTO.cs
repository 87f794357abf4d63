/*
 * Holds one detail line of a business document as nullable fields exposed through get/set
 * properties, layered on BaseBusinessDetailDTO. Most price and quantity properties carry
 * EvmetorDecimalConverter and both date properties carry EvmetorDateTimeYMDConverter, so
 * Newtonsoft.Json writes them through those converters, while strings, package_ratio and the stock
 * quantities use default serialization. The property names match the field names that
 * DYKTGridColumnCtrl gives its grid columns, such as sale_price, main_supcust and dyqty.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Adds the sale, shipping-order, stock, branch, classification and supplier fields to the base
    /// detail line; every field is nullable, so null means not supplied, not zero.
    /// </summary>
    public class DYKTDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// Backing field for sale_price; it reaches JSON through EvmetorDecimalConverter, unlike
        /// sale_price on DYKTItemDTO.
        /// </summary>
        private decimal? _sale_price;
        /// <summary>
        /// Backing field for sale_total, the sale-price amount that fills the sale_total grid
        /// column.
        /// </summary>
        private decimal? _sale_total;

        /// <summary>
        /// send_qty and avg_rate go through EvmetorDecimalConverter like the price fields. Dates
        /// use the year-month-day converter.
        /// </summary>
        private decimal? _send_qty;
        private decimal? _avg_rate;

        /// <summary>
        /// Backing fields for produce_date and valid_date; their properties read and write JSON
        /// through the year-month-day converter.
        /// </summary>
        private DateTime? _produce_date;
        private DateTime? _valid_date;
        private string _item_barcode;
        /// <summary>
        /// The four po_ fields hold the shipping-order count, quantity, unit price and quantity
        /// already shipped, and all four use EvmetorDecimalConverter.
        /// </summary>
        private decimal? _po_large_qty;
        private decimal? _po_real_qty;
        private decimal? _po_price;
        private decimal? _po_send_qty;
        private string _stock_type;
        /// <summary>
        /// my_stock, other_stock and dyqty have no EvmetorDecimalConverter, so they serialize
        /// differently from the other decimal fields. They fill the qty-formatted stock columns.
        /// </summary>
        private decimal? _my_stock;
        private decimal? _other_stock;
        private string _product_area;
        /// <summary>
        /// branch_no is the source (shipping) company and d_branch_no the target company of the
        /// line.
        /// </summary>
        private string _branch_no;
        private string _d_branch_no;
        /// <summary>
        /// Stored as int?, not decimal, and its property has no converter, so it serializes as a
        /// plain integer or null.
        /// </summary>
        private int? _package_ratio;
        private string _item_brandname;
        private string _item_clsno;
        private string _item_clsname;
        private string _main_supcust;
        private string _main_supcustname;
        private decimal? _dyqty;
        /// <summary>
        /// Kept as a string, not a number, so no decimal converter applies and the text is passed
        /// through as is.
        /// </summary>
        private string _box_conn_qty;

        /// <summary>
        /// 售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get { return _sale_price; } set { _sale_price = value; } }

        /// <summary>
        /// 售价金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get { return _sale_total; } set { _sale_total = value; } }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get { return _send_qty; } set { _send_qty = value; } }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get { return _avg_rate; } set { _avg_rate = value; } }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get { return _produce_date; } set { _produce_date = value; } }
        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get { return _valid_date; } set { _valid_date = value; } }
        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get { return _item_barcode; } set { _item_barcode = value; } }
        /// <summary>
        /// 发货指令的条数
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_large_qty { get { return _po_large_qty; } set { _po_large_qty = value; } }
        /// <summary>
        /// 发货指令的数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_real_qty { get { return _po_real_qty; } set { _po_real_qty = value; } }
        /// <summary>
        /// 发货指令的单价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_price { get { return _po_price; } set { _po_price = value; } }
        /// <summary>
        /// 发货指令已发货的数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_send_qty { get { return _po_send_qty; } set { _po_send_qty = value; } }
        /// <summary>
        /// 库存类型
        /// </summary>
        public string stock_type { get { return _stock_type; } set { _stock_type = value; } }
        /// <summary>
        /// 当前公司|发货公司的库存
        /// </summary>
        public decimal? my_stock { get { return _my_stock; } set { _my_stock = value; } }
        /// <summary>
        /// 出货方的库存
        /// </summary>
        public decimal? other_stock { get { return _other_stock; } set { _other_stock = value; } }
        /// <summary>
        /// 产品区域
        /// </summary>
        public string product_area { get { return _product_area; } set { _product_area = value; } }
        /// <summary>
        /// 公司|源公司  出货方
        /// </summary>
        public string branch_no { get { return _branch_no; } set { _branch_no = value; } }
        /// <summary>
        /// 目标公司
        /// </summary>
        public string d_branch_no { get { return _d_branch_no; } set { _d_branch_no = value; } }

        /// <summary>
        /// No JsonConverter here, so a value such as 12 is written as the JSON integer 12.
        /// </summary>
        public int? package_ratio { get { return _package_ratio; } set { _package_ratio = value; } }

        public string item_brandname { get { return _item_brandname; } set { _item_brandname = value; } }

        public string item_clsno { get { return _item_clsno; } set { _item_clsno = value; } }

        public string item_clsname { get { return _item_clsname; } set { _item_clsname = value; } }

        /// <summary>
        /// Supplier code and name back the main_supcust and main_supcustname grid columns, which
        /// are added only when supplier display is allowed for the operator's branch.
        /// </summary>
        public string main_supcust { get { return _main_supcust; } set { _main_supcust = value; } }

        public string main_supcustname { get { return _main_supcustname; } set { _main_supcustname = value; } }

        /// <summary>
        /// Fills the dyqty grid column, which is added only when the DYqty company setting is on.
        /// </summary>
        public decimal? dyqty { get { return _dyqty; } set { _dyqty = value; } }
        /// <summary>
        /// 每箱数量
        /// </summary>
        public string box_conn_qty { get { return _box_conn_qty; } set { _box_conn_qty = value; } }
    }
}
