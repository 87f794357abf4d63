/*
 * Holds one row of the per-item report. Its property names match column aliases produced by
 * MIRptQueryByItemAppService.GetSqlString, and each property wraps a private field with no logic.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MIRptQueryByItemDTO : BaseReportDTO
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

        private decimal? _real_qty;

        public decimal? real_qty
        {
            get { return _real_qty; }
            set { _real_qty = value; }
        }

        /// <summary>
        /// price is the quantity-weighted average valid price of the row, which the query computes
        /// as dc_amt divided by real_qty.
        /// </summary>
        private decimal? _price;
        public decimal? price
        {
            get { return _price; }
            set { _price = value; }
        }

        /// <summary>
        /// dc_amt sums valid_price times real_qty over the detail lines, while sale_amt does the
        /// same with sale_price.
        /// </summary>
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
        /// <summary>
        /// The comb_ fields describe the combined item on the sheet master, and comb_item_name
        /// comes from a lookup of that item number in t_bd_item_info.
        /// </summary>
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
        private decimal? _com_price;

        public decimal? com_price
        {
            get { return _com_price; }
            set { _com_price = value; }
        }
        private decimal? _com_amt;

        public decimal? com_amt
        {
            get { return _com_amt; }
            set { _com_amt = value; }
        }

        /// <summary>
        /// com_sale_amt is the summed combined quantity times one branch sale price, so it stays
        /// null when no price row is found for the combined item.
        /// </summary>
        private decimal? _com_sale_amt;

        public decimal? com_sale_amt
        {
            get { return _com_sale_amt; }
            set { _com_sale_amt = value; }
        }
    }
}
