namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// POS销售单明细传输对象
    /// </summary>
    public class PosSaleItemDTO
    {
        /// <summary>
        /// 流水ID
        /// </summary>
        public int flow_id
        {
            // Defaults to 0 when never assigned, which cannot be told apart from a real 0
            // identifier.
            get;
            set;
        }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no
        {
            get;
            set;
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            get;
            set;
        }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal source_price
        {
            get;
            set;
        }

        /// <summary>
        /// 售价
        /// </summary>
        public decimal sale_price
        {
            get;
            set;
        }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal sale_qty
        {
            // Held as decimal, so a fractional quantity such as 1.5 is kept exactly; defaults to 0
            // when unset.
            get;
            set;
        }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal sale_money
        {
            // Not derived from sale_price and sale_qty here; it stays 0 until a caller sets it, so
            // any agreement with price times quantity rests on the caller.
            get;
            set;
        }

        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way
        {
            get;
            set;
        }

        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_man
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 促销类型传输对象
    /// </summary>
    public class PromotionTypeDTO
    {
        /// <summary>The promotion's range of application (t_bd_sale_typ.app_range).</summary>
        public string subject { get; set; }

        /// <summary>
        /// 促销类型ID
        /// </summary>
        public string id
        {
            // Kept as text, so identifiers compare as strings; null until assigned.
            get;
            set;
        }

        /// <summary>
        /// 促销类型名称
        /// </summary>
        public string name
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 销售支付方式传输对象
    /// </summary>
    public class SalePayWayDTO
    {
        /// <summary>
        /// 支付方式ID
        /// </summary>
        public string id
        {
            get;
            set;
        }

        /// <summary>
        /// 支付方式名称
        /// </summary>
        public string name
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 交易类型传输对象
    /// </summary>
    public class TransTypeDTO
    {
        /// <summary>The transaction type's code (EnumTransType name).</summary>
        public string transType { get; set; }

        /// <summary>Where the goods are delivered (EnumDeliverPlace name).</summary>
        public string deliverPlace { get; set; }

        /// <summary>
        /// 交易类型ID
        /// </summary>
        public string id
        {
            get;
            set;
        }

        /// <summary>
        /// 交易类型名称
        /// </summary>
        public string name
        {
            get;
            set;
        }
    }
}
