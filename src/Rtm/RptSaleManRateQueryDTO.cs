/*
 * Holds one row of the salesman and item sales report, with each property named after a column
 * alias of the query built in RptSaleManRateQueryAppService. Text fields identify the branch,
 * salesman and item. Nullable decimal fields carry the summed amounts, so a missing value stays
 * null rather than 0.
 */
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManRateQueryDTO : BaseReportDTO
    {
        private string _branch_no;

        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        private string _branch_name;

        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        private string _sale_id;

        public string sale_id
        {
            get { return _sale_id; }
            set { _sale_id = value; }
        }

        private string _sale_name;

        public string sale_name
        {
            get { return _sale_name; }
            set { _sale_name = value; }
        }

        private string _item_no;

        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }

        private string _item_name;

        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }

        private decimal? _sale_qty;

        /// <summary>
        /// Units sold minus units returned, summed over the filtered days.
        /// </summary>
        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }

        private decimal? _send_qty;

        public decimal? send_qty
        {
            get { return _send_qty; }
            set { _send_qty = value; }
        }

        private decimal? _sale_money;

        public decimal? sale_money
        {
            get { return _sale_money; }
            set { _sale_money = value; }
        }

        private decimal? _avg_price;

        /// <summary>
        /// Net money divided by net quantity; the query returns 0 when net quantity is 0.
        /// </summary>
        public decimal? avg_price
        {
            get { return _avg_price; }
            set { _avg_price = value; }
        }

        private decimal? _avg_cost_amt;

        /// <summary>
        /// A total cost, not an average: unit cost times quantity sold, less returns, plus units
        /// given away.
        /// </summary>
        public decimal? avg_cost_amt
        {
            get { return _avg_cost_amt; }
            set { _avg_cost_amt = value; }
        }

        private decimal? _avg_profit_amt;

        public decimal? avg_profit_amt
        {
            get { return _avg_profit_amt; }
            set { _avg_profit_amt = value; }
        }
        private decimal? _avg_notsend_profit_amt;

        /// <summary>
        /// Profit on net money without gift amounts, set against the same cost, which still
        /// includes units given away.
        /// </summary>
        public decimal? avg_notsend_profit_amt
        {
            get { return _avg_notsend_profit_amt; }
            set { _avg_notsend_profit_amt = value; }
        }
    }
}
