/*
 * Carries one detail line of a business document, adding pricing, batch-date, stock and barcode
 * fields to the inherited detail members. Every property only reads and writes its backing field,
 * with no validation or derived values. Four money fields and both dates carry Newtonsoft
 * JsonConverter attributes, so their wire format comes from the shared converters, while the other
 * numeric fields use Newtonsoft's default decimal handling.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using Newtonsoft.Json;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using System;

    public class TGDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// All numeric fields are nullable, so null means no value was supplied and is serialized
        /// as null rather than zero.
        /// </summary>
        private decimal? _salePrice;
        private decimal? _saleTotal;
        private decimal? _avgRate;
        private DateTime? _produceDate;
        private DateTime? _validDate;
        private string _itemBarcode;
        private string _stockType;
        private decimal? _myStock;
        private decimal? _otherStock;
        private string _productArea;
        private decimal? _vipPrice;
        private decimal? _validDays;
        private decimal? _notTaxAmt;

        /// <summary>
        /// Kept as text rather than a number, so any arithmetic on it needs an explicit parse by
        /// the caller.
        /// </summary>
        private string _boxConnQty;

        private string _dbNo;
        /// <summary>
        /// sale_price and sale_total are the fields that TGGridColumnCtrl adds as grid columns only
        /// for OpOut or OpBoth price rights; the values are still carried here either way.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price
        {
            get { return _salePrice; } 
            set { _salePrice = value; } 
        }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total
        {
            get { return _saleTotal; } 
            set { _saleTotal = value; } 
        }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate
        {
            get { return _avgRate; } 
            set { _avgRate = value; } 
        }
        /// <summary>
        /// produce_date and valid_date use the YMD date converter, whereas the dates in TGOrderDTO
        /// use the full date-time converter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date
        {
            get { return _produceDate; } 
            set { _produceDate = value; } 
        }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date
        {
            get { return _validDate; } 
            set { _validDate = value; } 
        }
        public string item_barcode
        {
            get { return _itemBarcode; } 
            set { _itemBarcode = value; } 
        }
        public string stock_type
        {
            get { return _stockType; } 
            set { _stockType = value; } 
        }
        /// <summary>
        /// my_stock, other_stock, vip_price and valid_days have no converter attribute, so
        /// Newtonsoft's default rules format them.
        /// </summary>
        public decimal? my_stock
        {
            get { return _myStock; } 
            set { _myStock = value; } 
        }
        public decimal? other_stock
        {
            get { return _otherStock; } 
            set { _otherStock = value; } 
        }
        public string product_area
        {
            get { return _productArea; } 
            set { _productArea = value; } 
        }
        public decimal? vip_price
        {
            get { return _vipPrice; } 
            set { _vipPrice = value; } 
        }
        public decimal? valid_days
        {
            get { return _validDays; } 
            set { _validDays = value; } 
        }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? not_tax_amt
        {
            get { return _notTaxAmt;} 
            set { _notTaxAmt = value; } 
        }

        public string box_conn_qty
        {
            get { return _boxConnQty;} 
            set { _boxConnQty = value; }
        }

        public string db_no
        {
            get { return _dbNo;} 
            set { _dbNo = value; }
        }
    }
}
