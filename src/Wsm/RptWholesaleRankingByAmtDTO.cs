/*
 * Carries one customer's row of the wholesale ranking, with properties named after the column
 * aliases in RptWholesaleRankingByAmtAppService.GetSqlString. Every figure is a nullable decimal.
 * Only profit_per is text: SQL fills it as '0.00%', and export replaces it when sub_amt is not
 * zero.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleRankingByAmtDTO : BaseReportDTO
    {
        private string _supcust_no;
        private string _sup_name;
        /// <summary>
        /// Quantity including send_qty, with RI lines subtracted.
        /// </summary>
        private decimal? _sub_qty;
        /// <summary>
        /// real_qty times valid_price with RI lines subtracted; this is the default sort key.
        /// </summary>
        private decimal? _sml_amt;
        /// <summary>
        /// Net amount with tax removed by dividing by 1 + tax.
        /// </summary>
        private decimal? _sub_amt_tax;
        /// <summary>
        /// sml_amt minus sub_amt_tax.
        /// </summary>
        private decimal? _total_tax;
        /// <summary>
        /// Only SO quantities are summed here, while sub_amt holds the SO amounts.
        /// </summary>
        private decimal? _real_qty;
        private decimal? _sub_amt;
        /// <summary>
        /// RI quantities and amounts, negated by the query.
        /// </summary>
        private decimal? _return_qty;
        private decimal? _return_amt;
        /// <summary>
        /// send_qty summed with RI lines negated; send_amt multiplies it by valid_price.
        /// </summary>
        private decimal? _send_qty;
        private decimal? _send_amt;
        /// <summary>
        /// Cost basis per line, either cost_price or the average-cost function, scaled by (real_qty
        /// + send_qty) / item_qty.
        /// </summary>
        private decimal? _cost_amt;
        /// <summary>
        /// sub_amt minus cost, signed by trans_no; it is the numerator of profit_per.
        /// </summary>
        private decimal? _avg_amt;
        /// <summary>
        /// Text such as "25.00%", built from avg_amt / sub_amt during export.
        /// </summary>
        private string _profit_per;

        public string supcust_no
        {
            get
            {
                return _supcust_no;
            }
            set
            {
                _supcust_no = value;
            }
        }
        public string sup_name
        {
            get
            {
                return _sup_name;
            }
            set
            {
                _sup_name = value;
            }
        }
        public decimal? sub_qty
        {
            get
            {
                return _sub_qty;
            }
            set
            {
                _sub_qty = value;
            }
        }
        public decimal? sml_amt
        {
            get
            {
                return _sml_amt;
            }
            set
            {
                _sml_amt = value;
            }
        }
        public decimal? sub_amt_tax
        {
            get
            {
                return _sub_amt_tax;
            }
            set
            {
                _sub_amt_tax = value;
            }
        }
        public decimal? total_tax
        {
            get
            {
                return _total_tax;
            }
            set
            {
                _total_tax = value;
            }
        }
        public decimal? real_qty
        {
            get
            {
                return _real_qty;
            }
            set
            {
                _real_qty = value;
            }
        }
        public decimal? sub_amt
        {
            get
            {
                return _sub_amt;
            }
            set
            {
                _sub_amt = value;
            }
        }
        public decimal? return_qty
        {
            get
            {
                return _return_qty;
            }
            set
            {
                _return_qty = value;
            }
        }
        public decimal? return_amt
        {
            get
            {
                return _return_amt;
            }
            set
            {
                _return_amt = value;
            }
        }
        public decimal? send_qty
        {
            get
            {
                return _send_qty;
            }
            set
            {
                _send_qty = value;
            }
        }
        public decimal? send_amt
        {
            get
            {
                return _send_amt;
            }
            set
            {
                _send_amt = value;
            }
        }
        public decimal? cost_amt
        {
            get
            {
                return _cost_amt;
            }
            set
            {
                _cost_amt = value;
            }
        }
        public decimal? avg_amt
        {
            get
            {
                return _avg_amt;
            }
            set
            {
                _avg_amt = value;
            }
        }
        public string profit_per
        {
            get
            {
                return _profit_per;
            }
            set
            {
                _profit_per = value;
            }
        }
    }
}
