/*
 * Carries one detail line of a ZR sheet on top of the base detail fields, with a comparer that
 * treats lines as equal when their flow_id values are equal. Nullable prices, amounts and
 * quantities serialize through EvmetorDecimalConverter, and the two dates through
 * EvmetorDateTimeYMDConverter. The remaining fields use default JSON handling.
 */
using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Equality and hash both depend on flow_id alone. Distinct or a HashSet using this comparer
    /// therefore keeps one line per flow_id, the first one met, whatever its other fields hold.
    /// </summary>
    public class ZRDetailsDTOComparer : System.Collections.Generic.IEqualityComparer<ZRDetailDTO>
    {
        public bool Equals(ZRDetailDTO x, ZRDetailDTO y)
        {
            // Check whether the  objects' properties are equal. 
            return x.flow_id == y.flow_id;
        }

        // If Equals() returns true for a pair of objects  
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(ZRDetailDTO obj)
        {
            // The hash comes from the same single field that Equals compares, so lines that are
            // equal always land in the same hash bucket.
            return obj.flow_id.GetHashCode();
        }

    }
    public class ZRDetailDTO : Core.BaseBusinessDetailDTO
    {
        /// <summary>
        /// Each property reads and writes its backing field as is, with no validation or rounding;
        /// formatting is left to the JSON converters.
        /// </summary>
        private decimal? _sale_price;
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price
        {
            get { return _sale_price; }
            set { _sale_price = value; }
        }

        private decimal? _sale_total;
        /// <summary>
        /// 零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total
        {
            get { return _sale_total; }
            set { _sale_total = value; }
        }

        private decimal? _send_qty;
        /// <summary>
        /// 赠送数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty
        {
            get { return _send_qty; }
            set { _send_qty = value; }
        }
        private decimal? _send_amt;
        /// <summary>
        /// 赠送金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_amt
        {
            get { return _send_amt; }
            set { _send_amt = value; }
        }
        private DateTime? _produce_date;
        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date
        {
            get { return _produce_date; }
            set { _produce_date = value; }
        }
        private DateTime? _valid_date;
        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date
        {
            get { return _valid_date; }
            set { _valid_date = value; }
        }
        private string _product_area;
        /// <summary>
        /// 产地
        /// </summary>
        public string product_area
        {
            get { return _product_area; }
            set { _product_area = value; }
        }
        private string _item_brandname;
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname
        {
            get { return _item_brandname; }
            set { _item_brandname = value; }
        }
        private string _item_brand;
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand
        {
            get { return _item_brand; }
            set { _item_brand = value; }
        }

        private string _item_clsname;
        /// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }
        private string _item_clsno;
        /// <summary>
        /// 分类
        /// </summary>
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        /// <summary>
        /// 包装规格
        /// </summary>
        private int? _package_ratio;
        public int? package_ratio
        {
            get
            {
                return _package_ratio;
            }
            set
            {
                _package_ratio = value;
            }
        }


        /// <summary>
        /// orgi_price has no converter attribute, so it uses the serializer's default decimal
        /// handling, unlike sale_price and the amounts.
        /// </summary>
        private decimal? _orgi_price;
        /// <summary>
        /// 原价
        /// </summary>
        public decimal? orgi_price
        {
            get { return _orgi_price; }
            set { _orgi_price = value; }
        }

        /// <summary>
        /// valid_price is not nullable, so an unset value reads and serializes as 0 rather than
        /// null.
        /// </summary>
        private decimal _valid_price;
        /// <summary>
        /// 效价
        /// </summary>
        public decimal valid_price
        {
            get { return _valid_price; }
            set { _valid_price = value; }
        }
    }
}
