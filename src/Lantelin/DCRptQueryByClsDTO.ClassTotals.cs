/*
 * Carries one report row keyed by item class and branch, with nullable decimal figures for check,
 * plus, stock and balance quantities and amounts. The class is partial, so these members merge
 * with any further declarations of DCRptQueryByClsDTO into one type. Each property simply wraps
 * its backing field, with no checks or conversion.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCRptQueryByClsDTO
    {

        /// <summary>
        /// The string fields keep whatever value is set, including null or untrimmed text, because
        /// no property here trims or validates.
        /// </summary>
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

        /// <summary>
        /// Every figure is decimal?, so a null for a missing value stays distinct from an actual
        /// zero, and code that adds these up must handle null.
        /// </summary>
        private decimal? _check_qty;

        public decimal? check_qty
        {
            get { return _check_qty; }
            set { _check_qty = value; }
        }
        private decimal? _check_amt;

        public decimal? check_amt
        {
            get { return _check_amt; }
            set { _check_amt = value; }
        }
        private decimal? _check_notax_amt;

        public decimal? check_notax_amt
        {
            get { return _check_notax_amt; }
            set { _check_notax_amt = value; }
        }

        private decimal? _check_sale_amt;
        public decimal? check_sale_amt
        {
            get { return _check_sale_amt; }
            set { _check_sale_amt = value; }
        }

        private decimal? _plus_amt;
        public decimal? plus_amt
        {
            get { return _plus_amt; }
            set { _plus_amt = value; }
        }

        /// <summary>
        /// stock_qty sits beside the check and balance figures, but nothing in this class ties
        /// their values together, so each is set on its own.
        /// </summary>
        private decimal? _stock_qty;
        public decimal? stock_qty
        {
            get { return _stock_qty; }
            set { _stock_qty = value; }
        }

        private decimal? _balance_qty;
        public decimal? balance_qty
        {
            get { return _balance_qty; }
            set { _balance_qty = value; }
        }

        private decimal? _balance_amt;

        public decimal? balance_amt
        {
            get { return _balance_amt; }
            set { _balance_amt = value; }
        }

        private decimal? _balance_sale_amt;
        public decimal? balance_sale_amt
        {
            get { return _balance_sale_amt; }
            set { _balance_sale_amt = value; }
        }
    }
}
