namespace EVMETOR.ESHOP5.Application.Prc
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using Newtonsoft.Json;

    /// <summary>
    /// Line item of a special-price order. Only old_price and spec_saleprice pass through
    /// EvmetorDecimalConverter in JSON; the other decimals use the serializer's default decimal
    /// handling.
    /// </summary>
    public class DMDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// 原价
        /// </summary>
        private decimal? _old_price;
        /// <summary>
        /// 特选单价
        /// </summary>
        private decimal _spec_saleprice;
        /// <summary>
        /// 特选数量
        /// </summary>
        private decimal _limit_qty;
        /// <summary>
        /// 供应商联营费率标记
        /// </summary>
        private string _rate_flag;
        /// <summary>
        /// 管理费率
        /// </summary>
        private decimal _sup_rate;
        /// <summary>
        /// 以期销量
        /// </summary>
        private decimal _pre_saleqty;
        /// <summary>
        /// 进价
        /// </summary>
        private decimal _in_price;
        /// <summary>
        /// 验证未抛转的数量
        /// </summary>
        private bool _isValid;

        /// <summary>
        /// 原价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? old_price
        {
            // Nullable, so an unknown original price stays null instead of reading as 0, and
            // callers must handle the missing value.
            get { return _old_price; }
            set { _old_price = value; }
        }

        /// <summary>
        /// 特选单价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal spec_saleprice
        {
            // Non-nullable, so a payload that leaves it out yields 0 here, which looks the same as
            // an explicit zero price.
            get { return _spec_saleprice; }
            set { _spec_saleprice = value; }
        }
        /// <summary>
        /// 特选数量
        /// </summary>
        public decimal limit_qty
        {
            // Decimal rather than int, so fractional quantities are kept as sent.
            get { return _limit_qty; }
            set { _limit_qty = value; }
        }

        /// <summary>
        /// 供应商联营费率标记
        /// </summary>
        public string rate_flag
        {
            // Free-form string with no validation here; the set of allowed flag values is decided
            // elsewhere.
            get { return _rate_flag; }
            set { _rate_flag = value; }
        }

        /// <summary>
        /// 供应商品管理费率
        /// </summary>
        public decimal sup_rate
        {
            get { return _sup_rate; }
            set { _sup_rate = value; }
        }

        /// <summary>
        /// 预计销量
        /// </summary>
        public decimal pre_saleqty
        {
            get { return _pre_saleqty; }
            set { _pre_saleqty = value; }
        }

        /// <summary>
        /// 进价
        /// </summary>
        public decimal in_price
        {
            get { return _in_price; }
            set { _in_price = value; }
        }

        /// <summary>
        /// 验证未抛转的数量
        /// </summary>
        public bool isValid
        {
            // Plain bool defaulting to false, so an item counts as not valid until something sets
            // it.
            get { return _isValid; }
            set { _isValid = value; }
        }
    }
}
