/*
 * Holds one row of a price-band sales report broken down by item class: the class code and name, a
 * price band label, and nullable decimal totals, shares and rates. Each property reads and writes
 * its own private backing field with no checks or computation. Any derived value, such as a share
 * or a rate, must therefore be worked out and set by whoever fills the row. The class derives from
 * BaseReportDTO and implements IKBDTO.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商 品价格带  分析按商品小类分析 DTO
    /// </summary>
    public class RptSalePriceClassDTO : BaseReportDTO, IKBDTO
    {
        #region 属性........
        /// <summary>
        /// Together with _item_clsname, this is the only data this row has beyond
        /// RptSalePriceItemDTO; every other field here matches that class.
        /// </summary>
        private string _item_clsno;
        /// <summary>
        /// 商品小类
        /// </summary>
        public string item_clsno { get { return _item_clsno; } set { _item_clsno = value; } }

        private string _item_clsname;
        /// <summary>
        /// 商品小类名称
        /// </summary>
        public string item_clsname { get { return _item_clsname; } set { _item_clsname = value; } }

        /// <summary>
        /// The band is kept as a string label rather than a numeric range, so bands compare and
        /// sort as text unless a caller parses them.
        /// </summary>
        private string _col_split;
        /// <summary>
        /// 价格带
        /// </summary>
        public string col_split { get { return _col_split; } set { _col_split = value; } }

        /// <summary>
        /// All the numeric fields are nullable, so null (no value supplied) stays distinct from
        /// zero, and code that sums rows must handle null.
        /// </summary>
        private decimal? _sale_amt;
        /// <summary>
        /// 销售总额
        /// </summary>
        public decimal? sale_amt { get { return _sale_amt; } set { _sale_amt = value; } }

        private decimal? _sale_qty;
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get { return _sale_qty; } set { _sale_qty = value; } }

        private decimal? _avg_profit_amt;
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_profit_amt { get { return _avg_profit_amt; } set { _avg_profit_amt = value; } }

        /// <summary>
        /// The three shares and the rate are stored exactly as given; nothing here checks that
        /// shares across rows add up or stay within any range.
        /// </summary>
        private decimal? _sale_amt_rate;
        /// <summary>
        /// 销售金额占比
        /// </summary>
        public decimal? sale_amt_rate { get { return _sale_amt_rate; } set { _sale_amt_rate = value; } }

        private decimal? _sale_qty_rate;
        /// <summary>
        /// 销售件数占比
        /// </summary>
        public decimal? sale_qty_rate { get { return _sale_qty_rate; } set { _sale_qty_rate = value; } }

        private decimal? _avg_profit_amt_rate;
        /// <summary>
        /// 毛利额占比
        /// </summary>
        public decimal? avg_profit_amt_rate { get { return _avg_profit_amt_rate; } set { _avg_profit_amt_rate = value; } }

        private decimal? _profit_rate;
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get { return _profit_rate; } set { _profit_rate = value; } }

        private decimal? _kb_sale_amt;
        /// <summary>
        /// 本期客单价
        /// </summary>
        public decimal? kb_sale_amt { get { return _kb_sale_amt; } set { _kb_sale_amt = value; } }

        /// <summary>
        /// This count is held as a nullable decimal, the same type as the amounts, rather than as
        /// an integer.
        /// </summary>
        private decimal? _item_count;
        /// <summary>
        /// 商品数
        /// </summary>
        public decimal? item_count { get { return _item_count; } set { _item_count = value; } }

        #endregion
    }
}
