/*
 * Holds one row of the per-operator report. Its property names match the column aliases selected
 * by MIRptQueryByOperAppService.GetSqlString, and each property only stores and returns its
 * private field.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MIRptQueryByOperDTO : BaseReportDTO
    {


        /// <summary>
        /// order_man is the operator id from the sheet master. order_name is an oper_name matched
        /// in t_sys_operator, or null when none exists.
        /// </summary>
        private string _order_man;
        public string order_man
        {
            get { return _order_man; }
            set { _order_man = value; }
        }

        private string _order_name;
        public string order_name
        {
            get { return _order_name; }
            set { _order_name = value; }
        }

        /// <summary>
        /// branch_name is filled by a lookup of branch_no in t_bd_branch_info and is null when no
        /// branch row matches.
        /// </summary>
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

        /// <summary>
        /// real_qty, dc_amt and sale_amt are sums over the detail lines of the row's group. dc_amt
        /// uses valid_price and sale_amt uses sale_price.
        /// </summary>
        private decimal? _real_qty;

        public decimal? real_qty
        {
            get { return _real_qty; }
            set { _real_qty = value; }
        }
        private decimal? _dc_amt;

        public decimal? dc_amt
        {
            get { return _dc_amt; }
            set { _dc_amt = value; }
        }
        private decimal? _sale_amt;
        public decimal? sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }

        private string _comb_item_no;
        public string comb_item_no
        {
            get { return _comb_item_no; }
            set { _comb_item_no = value; }
        }

        private string _comb_item_name;
        public string comb_item_name
        {
            get { return _comb_item_name; }
            set { _comb_item_name = value; }
        }

        private decimal? _com_item_qty;

        public decimal? com_item_qty
        {
            get { return _com_item_qty; }
            set { _com_item_qty = value; }
        }

        private decimal? _com_amt;

        public decimal? com_amt
        {
            get { return _com_amt; }
            set { _com_amt = value; }
        }

        /// <summary>
        /// com_sale_amt multiplies com_item_qty by the sale price for the combined item under the
        /// first four characters of branch_no, so it is null when that price row is missing.
        /// </summary>
        private decimal? _com_sale_amt;

        public decimal? com_sale_amt
        {
            get { return _com_sale_amt; }
            set { _com_sale_amt = value; }
        }

    }
}
