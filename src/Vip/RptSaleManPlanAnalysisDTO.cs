/*
 * Holds one row of a salesperson plan-analysis report: the salesperson's id and name and, for each
 * measure, a total plus three breakdowns. Going by the field comments, the suffixes _r, _n_r and
 * _o_r stand for target met, not met and no target. Every property is a plain get and set over its
 * private field, with no checks or derived values, so whatever a query or caller puts in is
 * returned unchanged. Measures are nullable decimals, so an absent value stays null rather than
 * becoming zero.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Inherits BaseReportDTO. The public property names, not the underscored fields, are what
    /// anything reading or filling the row sees.
    /// </summary>
    public class RptSaleManPlanAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员销售员
        /// </summary>
        private string _sale_id;
        /// <summary>
        /// 销售员姓名
        /// </summary>
        private string _sale_name;
        /// <summary>
        /// 发卡数
        /// </summary>
        private decimal? _vip_qty;
        /// <summary>
        /// 发卡数-达标
        /// </summary>
        private decimal? _vip_qty_r;
        /// <summary>
        /// 发卡数-未达标
        /// </summary>
        private decimal? _vip_qty_n_r;
        /// <summary>
        /// 发卡数-无目标
        /// </summary>
        private decimal? _vip_qty_o_r;
        /// <summary>
        /// 延期改换成为会员数
        /// </summary>
        private decimal? _yf_qty;
        /// <summary>
        /// 延长人数-达标
        /// </summary>
        private decimal? _yf_qty_r;
        /// <summary>
        /// 延期-未达标
        /// </summary>
        private decimal? _yf_qty_n_r;
        /// <summary>
        /// 延期-无目标
        /// </summary>
        private decimal? _yf_qty_o_r;
        /// <summary>
        /// 会员客流数
        /// </summary>
        private decimal? _sale_qty;
        /// <summary>
        /// 会员客流数-达标
        /// </summary>
        private decimal? _sale_qty_r;
        /// <summary>
        /// 会员客流数-未达标
        /// </summary>
        private decimal? _sale_qty_n_r;
        /// <summary>
        /// 会员客流数-无目标
        /// </summary>
        private decimal? _sale_qty_o_r;
        /// <summary>
        /// 会员销售额
        /// </summary>
        private decimal? _sale_amt;
        /// <summary>
        /// 会员销售额-达标
        /// </summary>
        private decimal? _sale_amt_r;
        /// <summary>
        /// 会员销售额-未达标
        /// </summary>
        private decimal? _sale_amt_n_r;
        /// <summary>
        /// 会员销售额-无目标
        /// </summary>
        private decimal? _sale_amt_o_r;
        /// <summary>
        /// 整体客流数
        /// </summary>
        private decimal? _allsale_qty;
        /// <summary>
        /// 整体客流数-达标
        /// </summary>
        private decimal? _allsale_qty_r;
        /// <summary>
        /// 整体客流数-未达标
        /// </summary>
        private decimal? _allsale_qty_n_r;
        /// <summary>
        /// 整体客流数-无目标
        /// </summary>
        private decimal? _allsale_qty_o_r;
        /// <summary>
        /// 整体营业额
        /// </summary>
        private decimal? _allsale_amt;
        /// <summary>
        /// 整体营业额-达标
        /// </summary>
        private decimal? _allsale_amt_r;
        /// <summary>
        /// 整体营业额-未达标
        /// </summary>
        private decimal? _allsale_amt_n_r;
        /// <summary>
        /// 整体营业额-无目标
        /// </summary>
        private decimal? _allsale_amt_o_r;
        /// <summary>
        /// 退货数
        /// </summary>
        private decimal? _ret_qty;
        /// <summary>
        /// 退货率-达标
        /// </summary>
        private decimal? _ret_qty_r;
        /// <summary>
        /// 退货率-未达标
        /// </summary>
        private decimal? _ret_qty_n_r;
        /// <summary>
        /// 退货率-无目标
        /// </summary>
        private decimal? _ret_qty_o_r;
        /// <summary>
        /// 销售均价
        /// </summary>
        private decimal? _avg_price;
        /// <summary>
        /// 销售均价-达标
        /// </summary>
        private decimal? _avg_price_r;
        /// <summary>
        /// 销售均价-未达标
        /// </summary>
        private decimal? _avg_price_n_r;
        /// <summary>
        /// 销售均价-无目标
        /// </summary>
        private decimal? _avg_price_o_r;

        /// <summary>
        /// sale_id and sale_name are stored separately, and nothing here keeps the name in step
        /// with the id.
        /// </summary>
        public string sale_id
        {
            get { return _sale_id; }
            set { _sale_id = value; }
        }

        public string sale_name
        {
            get { return _sale_name; }
            set { _sale_name = value; }
        }

        /// <summary>
        /// vip_qty and its three breakdowns are independent values; nothing checks that vip_qty_r,
        /// vip_qty_n_r and vip_qty_o_r add up to vip_qty.
        /// </summary>
        public decimal? vip_qty
        {
            get { return _vip_qty; }
            set { _vip_qty = value; }
        }

        public decimal? vip_qty_r
        {
            get { return _vip_qty_r; }
            set { _vip_qty_r = value; }
        }

        public decimal? vip_qty_n_r
        {
            get { return _vip_qty_n_r; }
            set { _vip_qty_n_r = value; }
        }

        public decimal? vip_qty_o_r
        {
            get { return _vip_qty_o_r; }
            set { _vip_qty_o_r = value; }
        }

        /// <summary>
        /// The yf_qty group follows the same total-plus-three pattern as vip_qty, and each value is
        /// set on its own.
        /// </summary>
        public decimal? yf_qty
        {
            get { return _yf_qty; }
            set { _yf_qty = value; }
        }

        public decimal? yf_qty_r
        {
            get { return _yf_qty_r; }
            set { _yf_qty_r = value; }
        }

        public decimal? yf_qty_n_r
        {
            get { return _yf_qty_n_r; }
            set { _yf_qty_n_r = value; }
        }

        public decimal? yf_qty_o_r
        {
            get { return _yf_qty_o_r; }
            set { _yf_qty_o_r = value; }
        }

        /// <summary>
        /// Member measures (sale_qty, sale_amt) sit beside store-wide ones (allsale_qty,
        /// allsale_amt). The class keeps both as given and computes no share between them.
        /// </summary>
        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }

        public decimal? sale_qty_r
        {
            get { return _sale_qty_r; }
            set { _sale_qty_r = value; }
        }

        public decimal? sale_qty_n_r
        {
            get { return _sale_qty_n_r; }
            set { _sale_qty_n_r = value; }
        }

        public decimal? sale_qty_o_r
        {
            get { return _sale_qty_o_r; }
            set { _sale_qty_o_r = value; }
        }

        /// <summary>
        /// sale_amt and its breakdowns hold amounts rather than counts but use the same nullable
        /// decimal type, so they keep whatever precision the source provides.
        /// </summary>
        public decimal? sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }

        public decimal? sale_amt_r
        {
            get { return _sale_amt_r; }
            set { _sale_amt_r = value; }
        }

        public decimal? sale_amt_n_r
        {
            get { return _sale_amt_n_r; }
            set { _sale_amt_n_r = value; }
        }

        public decimal? sale_amt_o_r
        {
            get { return _sale_amt_o_r; }
            set { _sale_amt_o_r = value; }
        }

        /// <summary>
        /// A null allsale_qty stays null when read back, so any ratio built against sale_qty has to
        /// handle null as well as zero.
        /// </summary>
        public decimal? allsale_qty
        {
            get { return _allsale_qty; }
            set { _allsale_qty = value; }
        }

        public decimal? allsale_qty_r
        {
            get { return _allsale_qty_r; }
            set { _allsale_qty_r = value; }
        }

        public decimal? allsale_qty_n_r
        {
            get { return _allsale_qty_n_r; }
            set { _allsale_qty_n_r = value; }
        }

        public decimal? allsale_qty_o_r
        {
            get { return _allsale_qty_o_r; }
            set { _allsale_qty_o_r = value; }
        }

        /// <summary>
        /// The allsale_amt group works the same way; each setter simply overwrites its field.
        /// </summary>
        public decimal? allsale_amt
        {
            get { return _allsale_amt; }
            set { _allsale_amt = value; }
        }

        public decimal? allsale_amt_r
        {
            get { return _allsale_amt_r; }
            set { _allsale_amt_r = value; }
        }

        public decimal? allsale_amt_n_r
        {
            get { return _allsale_amt_n_r; }
            set { _allsale_amt_n_r = value; }
        }

        public decimal? allsale_amt_o_r
        {
            get { return _allsale_amt_o_r; }
            set { _allsale_amt_o_r = value; }
        }

        /// <summary>
        /// ret_qty and its three breakdowns are stored as given with no sign or range check, so
        /// zero or negative values pass through.
        /// </summary>
        public decimal? ret_qty
        {
            get { return _ret_qty; }
            set { _ret_qty = value; }
        }

        public decimal? ret_qty_r
        {
            get { return _ret_qty_r; }
            set { _ret_qty_r = value; }
        }

        public decimal? ret_qty_n_r
        {
            get { return _ret_qty_n_r; }
            set { _ret_qty_n_r = value; }
        }

        public decimal? ret_qty_o_r
        {
            get { return _ret_qty_o_r; }
            set { _ret_qty_o_r = value; }
        }

        /// <summary>
        /// avg_price is not derived from sale_amt and sale_qty in this class. It has to be filled
        /// like any other measure and stays null otherwise.
        /// </summary>
        public decimal? avg_price
        {
            get { return _avg_price; }
            set { _avg_price = value; }
        }

        public decimal? avg_price_r
        {
            get { return _avg_price_r; }
            set { _avg_price_r = value; }
        }

        public decimal? avg_price_n_r
        {
            get { return _avg_price_n_r; }
            set { _avg_price_n_r = value; }
        }

        /// <summary>
        /// Closes the last four-part group. A new measure would need a field and a property for its
        /// total and for each of the three breakdowns, following the same pattern.
        /// </summary>
        public decimal? avg_price_o_r
        {
            get { return _avg_price_o_r; }
            set { _avg_price_o_r = value; }
        }
    }

}
