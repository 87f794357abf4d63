/*
 * Holds one row of a daily purchase report: twelve nullable decimal quantities and amounts plus a
 * work_date string, each behind a plain get/set pair over a private field. Because the numbers are
 * decimal?, a missing value stays null rather than becoming zero.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptPurchaseDayQueryItemDTO : BaseReportDTO
    {

        /// <summary>
        /// Each amount is nullable, so a caller that adds them up must decide how to treat null;
        /// adding null to a decimal? yields null.
        /// </summary>
        private decimal? _tax;
        public decimal? tax
        {
            set { _tax = value; }
            get { return _tax; }
        }
        private decimal? _sub_qty;
        public decimal? sub_qty
        {
            set { _sub_qty = value; }
            get { return _sub_qty; }
        }
        private decimal? _sub_amt;
        public decimal? sub_amt
        {
            set { _sub_amt = value; }
            get { return _sub_amt; }
        }
        private decimal? _pi_qty;
        public decimal? pi_qty
        {
            set { _pi_qty = value; }
            get { return _pi_qty; }
        }
        private decimal? _pi_amt;
        public decimal? pi_amt
        {
            set { _pi_amt = value; }
            get { return _pi_amt; }
        }
        private decimal? _return_qty;
        public decimal? return_qty
        {
            set { _return_qty = value; }
            get { return _return_qty; }
        }
        private decimal? _return_amt;
        public decimal? return_amt
        {
            set { _return_amt = value; }
            get { return _return_amt; }
        }
        private decimal? _sale_amt;
        public decimal? sale_amt
        {
            set { _sale_amt = value; }
            get { return _sale_amt; }
        }
        private decimal? _plus_amt;
        public decimal? plus_amt
        {
            set { _plus_amt = value; }
            get { return _plus_amt; }
        }
        private decimal? _give_qty;
        public decimal? give_qty
        {
            set { _give_qty = value; }
            get { return _give_qty; }
        }
        /// <summary>
        /// sub_amt, sub_amt_tax and sub_amt_notax are three separate stored values; none is
        /// computed here from another or from tax.
        /// </summary>
        private decimal? _sub_amt_tax;
        public decimal? sub_amt_tax
        {
            set { _sub_amt_tax = value; }
            get { return _sub_amt_tax; }
        }
        private decimal? _sub_amt_notax;
        public decimal? sub_amt_notax
        {
            set { _sub_amt_notax = value; }
            get { return _sub_amt_notax; }
        }
        /// <summary>
        /// work_date is text, not a DateTime, so it holds whatever format the source gives and this
        /// class never parses it.
        /// </summary>
        private string _work_date;
        public string work_date
        {
            set { _work_date = value; }
            get { return _work_date; }
        }
    }
}
