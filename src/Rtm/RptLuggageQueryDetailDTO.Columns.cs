/*
 * Holds one row of a luggage (stored goods) query as plain properties: strings for codes, names
 * and the two formatted dates produce_date and valid_date, nullable decimals for limit_qty and
 * price, and a nullable DateTime for oper_date. Each property reads and writes its own backing
 * field directly, with no checks or conversions, so any value, including null, is stored as given.
 * The property names are the same lower-case, underscore-separated names the report query in
 * RptLuggageQueryQtyAppService selects, such as produce_date and item_brandname. Renaming a
 * property therefore changes both the JSON name and any name-based match against those columns.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptLuggageQueryDetailDTO
    {
        private System.String _branch_no;
        
        private System.String _branch_name;
        
        private System.String _flow_no;

        private System.String _item_no;

        private System.String _item_name;

        private System.String _item_subno;

        private System.String _sell_way;

        /// <summary>
        /// Nullable, so a row with no quantity keeps null here rather than 0.
        /// </summary>
        private System.Decimal? _limit_qty;

        private System.String _unit_no;

        private System.String _item_barcode;

        /// <summary>
        /// Kept as text, so these values are passed along exactly as they were set, with no date
        /// parsing or formatting.
        /// </summary>
        private System.String _produce_date;

        private System.String _valid_date;

        /// <summary>
        /// The only DateTime-typed field. It stays null until it is set.
        /// </summary>
        private System.DateTime? _oper_date;

        private System.String _oper_id;

        private System.String _oper_name;

        private System.String _sale_man;

        private System.String _sale_name;

        private System.String _card_no;

        private System.String _cust_name;

        private System.String _cust_tel;

        private System.String _item_clsno;

        private System.String _item_clsname;

        private System.String _item_brand;

        private System.String _item_brandname;

        private System.String _other2;

        private System.String _memo;

        private System.String _item_sn;

        /// <summary>
        /// Nullable like _limit_qty, so a missing price is null and not zero.
        /// </summary>
        private System.Decimal? _price;

        /// <summary>
        /// Each accessor below only assigns or returns its field. Nothing is trimmed, defaulted or
        /// validated.
        /// </summary>
        public System.String branch_no
        {
            set { _branch_no = value; }
            get { return _branch_no; }
        }

        public System.String branch_name
        {
            set { _branch_name = value; }
            get { return _branch_name; }
        }


        public System.String flow_no
        {
            set { _flow_no = value; }
            get { return _flow_no; }
        }

        public System.String item_no
        {
            set { _item_no = value; }
            get { return _item_no; }
        }

        public System.String item_name
        {
            set { _item_name = value; }
            get { return _item_name; }
        }

        public System.String item_subno
        {
            set { _item_subno = value; }
            get { return _item_subno; }
        }

        public System.String sell_way
        {
            set { _sell_way = value; }
            get { return _sell_way; }
        }

        public System.Decimal? limit_qty
        {
            set { _limit_qty = value; }
            get { return _limit_qty; }
        }

        public System.String unit_no
        {
            set { _unit_no = value; }
            get { return _unit_no; }
        }

        public System.String item_barcode
        {
            set { _item_barcode = value; }
            get { return _item_barcode; }
        }
        public System.String produce_date
        {
            set { _produce_date = value; }
            get { return _produce_date; }
        }

        public System.String valid_date
        {
            set { _valid_date = value; }
            get { return _valid_date; }
        }
        /// <summary>
        /// Only oper_date carries EvmetorDateTimeConverter. The other date fields are already
        /// strings, so they serialize as they are.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public System.DateTime? oper_date
        {
            set { _oper_date = value; }
            get { return _oper_date; }
        }

        public System.String oper_id
        {
            set { _oper_id = value; }
            get { return _oper_id; }
        }

        public System.String oper_name
        {
            set { _oper_name = value; }
            get { return _oper_name; }
        }

        public System.String sale_man
        {
            set { _sale_man = value; }
            get { return _sale_man; }
        }

        public System.String sale_name
        {
            set { _sale_name = value; }
            get { return _sale_name; }
        }

        public System.String card_no
        {
            set { _card_no = value; }
            get { return _card_no; }
        }

        public System.String cust_name
        {
            set { _cust_name = value; }
            get { return _cust_name; }
        }

        public System.String cust_tel
        {
            set { _cust_tel = value; }
            get { return _cust_tel; }
        }

        public System.String item_clsno
        {
            set { _item_clsno = value; }
            get { return _item_clsno; }
        }

        public System.String item_clsname
        {
            set { _item_clsname = value; }
            get { return _item_clsname; }
        }

        public System.String item_brand
        {
            set { _item_brand = value; }
            get { return _item_brand; }
        }

        public System.String item_brandname
        {
            set { _item_brandname = value; }
            get { return _item_brandname; }
        }

        public System.String other2
        {
            set { _other2 = value; }
            get { return _other2; }
        }

        public System.String memo
        {
            set { _memo = value; }
            get { return _memo; }
        }

        public System.String item_sn
        {
            set { _item_sn = value; }
            get { return _item_sn; }
        }

        /// <summary>
        /// A null price is kept as null.
        /// </summary>
        public System.Decimal? price
        {
            set { _price = value; }
            get { return _price; }
        }
    }
}
