/*
 * Carries one row of the wholesale ranking report, with property names that match the column
 * aliases of the ranking query. All numeric values are nullable decimals, so a column that is
 * absent or NULL stays null instead of 0.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleRankingByNumDTO : BaseReportDTO
    {
        private string _supcust_no; /*客户编码*/

        public string supcust_no
        {
            get { return _supcust_no; }
            set { _supcust_no = value; }
        }
        private string _sup_name; /*客户名称*/

        public string sup_name
        {
            get { return _sup_name; }
            set { _sup_name = value; }
        }
        /// <summary>
        /// Net quantity: SO quantity plus send quantity, minus the same for RI.
        /// </summary>
        private decimal? _sub_qty; /*数量小计*/

        public decimal? sub_qty
        {
            get { return _sub_qty; }
            set { _sub_qty = value; }
        }
        /// <summary>
        /// Net amount at valid_price, SO minus RI, before tax is removed.
        /// </summary>
        private decimal? _sml_amt; /*金额小计*/

        public decimal? sml_amt
        {
            get { return _sml_amt; }
            set { _sml_amt = value; }
        }
        private decimal? _sub_amt_tax; /*不含税金额小计*/

        public decimal? sub_amt_tax
        {
            get { return _sub_amt_tax; }
            set { _sub_amt_tax = value; }
        }
        /// <summary>
        /// Equals sml_amt minus sub_amt_tax.
        /// </summary>
        private decimal? _total_tax;

        public decimal? total_tax
        {
            get { return _total_tax; }
            set { _total_tax = value; }
        }

        private decimal? _real_qty;
        public decimal? real_qty
        {
            get { return _real_qty; }
            set { _real_qty = value; }
        }
        /// <summary>
        /// Sales-only amount; it is also the divisor for profit_per in Export.
        /// </summary>
        private decimal? _sub_amt;

        public decimal? sub_amt
        {
            get { return _sub_amt; }
            set { _sub_amt = value; }
        }
        /// <summary>
        /// 退货数量
        /// </summary>
        private decimal? _return_qty;

        /// <summary>
        /// Stored as a positive value even though returns reduce the net totals.
        /// </summary>
        public decimal? return_qty
        {
            get { return _return_qty; }
            set { _return_qty = value; }
        }
        private decimal? _return_amt;

        public decimal? return_amt
        {
            get { return _return_amt; }
            set { _return_amt = value; }
        }
        private decimal? _send_qty;

        public decimal? send_qty
        {
            get { return _send_qty; }
            set { _send_qty = value; }
        }
        private decimal? _send_amt;

        public decimal? send_amt
        {
            get { return _send_amt; }
            set { _send_amt = value; }
        }

        private decimal? _cost_amt;
        public decimal? cost_amt
        {
            get { return _cost_amt; }
            set { _cost_amt = value; }
        }
        /// <summary>
        /// Gross margin: signed amount minus cost, summed per customer.
        /// </summary>
        private decimal? _avg_amt;
        public decimal? avg_amt
        {
            get { return _avg_amt; }
            set { _avg_amt = value; }
        }
        /// <summary>
        /// Text such as "12.50%". SQL supplies '0.00%', and Export recomputes it when sub_amt is
        /// non-zero.
        /// </summary>
        private string _profit_per;
        public string profit_per
        {
            get { return _profit_per; }
            set { _profit_per = value; }
        }

    }
}
