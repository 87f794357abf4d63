/*
 * Carries one line of a return guide as nullable fields behind plain get/set properties, adding
 * prices, quantities, dates, location, item grouping and supplier data to the shared detail DTO.
 * No property validates or calculates anything; each one stores and returns its backing field, so
 * null means the value was never set. Decimal and date properties that carry a JsonConverter
 * attribute go through the project's own converters when Json.NET handles this object, and the
 * others use Json.NET's default handling. The lowercase underscored names match field keys that
 * the grid column control checks, such as main_supcust and sup_name.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class ReturnGuideDetailDTO: BaseBusinessDetailDTO
    {

        #region  private member attributes

        
        /// <summary>
        /// Each private field is used only by its matching property below, and every value type is
        /// nullable, so an unset quantity or price stays null rather than zero.
        /// </summary>
        private decimal? _salePrice;
        private decimal? _saleTotal;
        private decimal? _sendQty;
        private decimal? _avgRate;
        private DateTime? _produceDate;
        private DateTime? _validDate;
        private decimal? _poLargeQty;
        private decimal? _poRealQty;
        private decimal? _poPrice;
        private decimal? _poSendQty;
        private decimal? _validDays;
        private string _placeNo;
        private string _placeName;
        private string _productArea;
        private string _itemBrandname;
        private string _itemClsname;
        private int? _packageRatio;
        private decimal? _pfPrice;
        private decimal? _notTaxAmt;
        private decimal? _stockQty;
        private string _mainSupcust;
        private string _supName;
        private string _boxConnQty;

        #endregion

        #region  property members

        /// <summary>
        /// 售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price
        {
            // The JsonConverter attribute here and on the other marked decimal properties routes
            // serialization through EvmetorDecimalConverter; the setter itself stores whatever it
            // receives, null included.
            get { return _salePrice; }
            set { _salePrice = value; }
        }
        /// <summary>
        /// 售价金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total
        {
            get { return _saleTotal; }
            set { _saleTotal = value; }
        }
        /// <summary>
        /// 门店实际出库数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty
        {
            get { return _sendQty; }
            set { _sendQty = value; }
        }
        /// <summary>
        /// 平均折扣率
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate
        {
            get { return _avgRate; }
            set { _avgRate = value; }
        }
        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date
        {
            // Produce and valid dates use EvmetorDateTimeYMDConverter instead of the decimal
            // converter, while the property keeps any time part it is given.
            get { return _produceDate; }
            set { _produceDate = value; }
        }
        /// <summary>
        /// 有效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date
        {
            get { return _validDate; }
            set { _validDate = value; }
        }
        /// <summary>
        /// 收货数量(大)
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_large_qty
        {
            get { return _poLargeQty; }
            set { _poLargeQty = value; }
        }
        /// <summary>
        /// 收货数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_real_qty
        {
            get { return _poRealQty; }
            set { _poRealQty = value; }
        }
        /// <summary>
        /// 收货价格
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_price
        {
            get { return _poPrice; }
            set { _poPrice = value; }
        }
        /// <summary>
        /// 已发货数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_send_qty
        {
            get { return _poSendQty; }
            set { _poSendQty = value; }
        }
        /// <summary>
        /// valid_days and pf_price, like the string and int properties, have no JsonConverter
        /// attribute, so Json.NET's default conversion applies to them even where the type matches
        /// a converted property.
        /// </summary>
        public decimal? valid_days
        {
            get { return _validDays; }
            set { _validDays = value; }
        }
        public string place_no
        {
            get { return _placeNo; }
            set { _placeNo = value; }
        }
        public string place_name
        {
            get { return _placeName; }
            set { _placeName = value; }
        }

        public string product_area
        {
            get { return _productArea; }
            set { _productArea = value; }
        }

        public string item_brandname
        {
            get { return _itemBrandname; }
            set { _itemBrandname = value; }
        }
        public string item_clsname
        {
            get { return _itemClsname; }
            set { _itemClsname = value; }
        }
        /// <summary>
        /// 包装规格大包装为01小包装为06_小包装1大包装*小包装
        /// 换算比
        /// </summary>
        public int? package_ratio
        {
            // Nothing in this class applies the ratio to any quantity; it is stored as given and
            // stays null when unset.
            get { return _packageRatio; }
            set { _packageRatio = value; }
        }
        public decimal? pf_price
        {
            get { return _pfPrice; }
            set { _pfPrice = value; }
        }
        /// <summary>
        /// 不含税进价金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? not_tax_amt
        {
            get { return _notTaxAmt; }
            set { _notTaxAmt = value; }
        }
        /// <summary>
        /// 赊销数量/库存数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? stock_qty
        {
            get { return _stockQty; }
            set { _stockQty = value; }
        }
        /// <summary>
        /// main_supcust and sup_name are the two fields whose grid editor ReturnGuideGridColumnCtrl
        /// switches when the pur_return_ref setting is on.
        /// </summary>
        public string main_supcust
        {
            get { return _mainSupcust; }
            set { _mainSupcust = value; }
        }
        public string sup_name
        {
            get { return _supName; }
            set { _supName = value; }
        }
        /// <summary>
        /// box_conn_qty is held as text rather than a number, so it skips the decimal converter and
        /// needs parsing before any arithmetic.
        /// </summary>
        public string box_conn_qty
        {
            get { return _boxConnQty; }
            set { _boxConnQty = value; }
        }
        #endregion


        /// <summary>
        /// The empty constructor leaves every field null until it is assigned.
        /// </summary>
        public ReturnGuideDetailDTO()
        {
        }


    }
}
