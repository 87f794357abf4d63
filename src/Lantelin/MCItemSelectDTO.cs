/*
 * Carries one row of an item selection list: codes, name, unit, supplier, size and remarks as
 * strings, plus retail price, retail amount, stock quantity and weight as nullable decimals. When
 * Json.NET serializes or deserializes the object, each decimal property goes through
 * EvmetorDecimalConverter while the strings use default handling.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;using EVMETOR.ESHOP5.Common;
using System.Collections.Generic;using System.Linq;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Derives from no base type, so it carries its own item_no, item_name and unit_no instead of
    /// inheriting them as MCItemDTO does.
    /// </summary>
    public class MCItemSelectDTO
    {
        private string _itemNo;
        public string item_no
        {
            get { return _itemNo; }
            set { _itemNo = value; }
        }

        private string _itemSubno;
        public string item_subno
        {
            get { return _itemSubno; }
            set { _itemSubno = value; }
        }

        private string _itemName;
        public string item_name
        {
            get { return _itemName; }
            set { _itemName = value; }
        }

        private string _unitNo;
        public string unit_no
        {
            get { return _unitNo; }
            set { _unitNo = value; }
        }

        private string _supName;
        public string sup_name
        {
            get { return _supName; }
            set { _supName = value; }
        }

        private string _itemSize;
        /// <summary>
        /// 规格名称
        /// </summary>
        public string item_size
        {
            get { return _itemSize; }
            set { _itemSize = value; }
        }

        private string _itemRem;
        public string item_rem
        {
            get { return _itemRem; }
            set { _itemRem = value; }
        }

        /// <summary>
        /// The converter attribute sits on the property and only affects JSON; reading or setting
        /// the value from code keeps the full decimal.
        /// </summary>
        private decimal? _salePrice;
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price
        {
            get { return _salePrice; }
            set { _salePrice = value; }
        }

        private decimal? _saleTotal;
        /// <summary>
        /// 零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total
        {
            get { return _saleTotal; }
            set { _saleTotal = value; }
        }

        private decimal? _stockQty;
        /// <summary>
        /// 库存量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? stock_qty
        {
            get { return _stockQty; }
            set { _stockQty = value; }
        }

        /// <summary>
        /// The converter shapes this value like the other decimals in JSON, and null stays distinct
        /// from zero.
        /// </summary>
        private decimal? _spec;
        /// <summary>
        /// 重量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? spec
        {
            get { return _spec; }
            set { _spec = value; }
        }
    }
}
