/*
 * Holds one row of the ABC profit report: item identity, quantity, sales and profit figures, two
 * rate values and the ABC class. Each property only reads and writes its private field. Property
 * names match the columns that the report SQL sums and sorts on.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptABCSaleSummaryProfitDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        private string _item_no;
        private string _item_name;
        private string _unit_no;
        private string _item_size;
        /// <summary>
        /// The numeric fields are nullable decimals, so each can hold null rather than being forced
        /// to zero.
        /// </summary>
        private Nullable<decimal> _sale_qty;
        private Nullable<decimal> _sale_amt;
        private Nullable<decimal> _profit_amt;
        private Nullable<decimal> _amt_rate;
        private Nullable<decimal> _all_amt_rate;
        /// <summary>
        /// abc_type is the first key of the report's default sort, ahead of profit_amt descending.
        /// </summary>
        private string _abc_type;
        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }
        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }
        public string unit_no
        {
            get { return _unit_no; }
            set { _unit_no = value; }
        }
        public string item_size
        {
            get { return _item_size; }
            set { _item_size = value; }
        }
        public Nullable<decimal> sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }
        public Nullable<decimal> sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }
        public Nullable<decimal> profit_amt
        {
            get { return _profit_amt; }
            set { _profit_amt = value; }
        }
        public Nullable<decimal> amt_rate
        {
            get { return _amt_rate; }
            set { _amt_rate = value; }
        }
        public Nullable<decimal> all_amt_rate
        {
            get { return _all_amt_rate; }
            set { _all_amt_rate = value; }
        }
        public string abc_type
        {
            get { return _abc_type; }
            set { _abc_type = value; }
        }
      
    }

}
