/*
 * Holds one row of the top-level item class sales summary: the class code and name plus nullable
 * quantities and amounts, with property names that match the aliases GetSqlString selects.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptSaleAnalysisBigClassTotalWeixinDTO : BaseReportDTO
    {
        private string _item_clsno;
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        private string _item_clsname;
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        private decimal? _sale_qty;
        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }

        private decimal? _sale_amt;
        public decimal? sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }

        private decimal? _ret_qty;
        public decimal? ret_qty
        {
            get { return _ret_qty; }
            set { _ret_qty = value; }
        }

        private decimal? _ret_amt;
        public decimal? ret_amt
        {
            get { return _ret_amt; }
            set { _ret_amt = value; }
        }

        /// <summary>
        /// GetSqlString selects no giv_qty, giv_amt or source_amt column.
        /// </summary>
        private decimal? _giv_qty;
        public decimal? giv_qty
        {
            get { return _giv_qty; }
            set { _giv_qty = value; }
        }

        private decimal? _giv_amt;
        public decimal? giv_amt
        {
            get { return _giv_amt; }
            set { _giv_amt = value; }
        }

        private decimal? _source_amt;
        public decimal? source_amt
        {
            get { return _source_amt; }
            set { _source_amt = value; }
        }

        private decimal? _pre_amt;
        public decimal? pre_amt
        {
            get { return _pre_amt; }
            set { _pre_amt = value; }
        }

        /// <summary>
        /// sum_qty and sum_amt arrive already computed as sales minus returns, and the setters
        /// store them without checking them against sale_qty and ret_qty.
        /// </summary>
        private decimal? _sum_qty;
        public decimal? sum_qty
        {
            get { return _sum_qty; }
            set { _sum_qty = value; }
        }

        private decimal? _sum_amt;
        public decimal? sum_amt
        {
            get { return _sum_amt; }
            set { _sum_amt = value; }
        }

        /// <summary>
        /// not_tax_amt plus tax_amt matches sum_amt, within the 4-place rounding, only when every
        /// line has sell_way A or B.
        /// </summary>
        private decimal? _not_tax_amt;
        public decimal? not_tax_amt
        {
            get { return _not_tax_amt; }
            set { _not_tax_amt = value; }
        }

        private decimal? _tax_amt;
        public decimal? tax_amt
        {
            get { return _tax_amt; }
            set { _tax_amt = value; }
        }

        /// <summary>
        /// amt_rate likewise has no matching alias in GetSqlString's select.
        /// </summary>
        private decimal? _amt_rate;
        public decimal? amt_rate
        {
            get { return _amt_rate; }
            set { _amt_rate = value; }
        }
    }
}
