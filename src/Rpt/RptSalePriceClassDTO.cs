/*
 * Holds one row of a sales report grouped by item class: a class number and name, a col_split
 * string, and nullable decimal figures for sales amount, quantity, average profit, their rates,
 * profit rate, kb_sale_amt and item count. It has the same figures as RptSalePriceBrandDTO and
 * differs only in its key fields. Every property passes values straight to and from a private
 * field, with no validation or computation.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// RptSalePriceClassDTO
    /// </summary>
    public class RptSalePriceClassDTO : BaseReportDTO,IKBDTO
    {
        private string _item_clsno;
        private string _item_clsname;
        private string _col_split;
        /// <summary>
        /// The figures are decimal?, so a missing measure stays null instead of becoming 0, and
        /// totals or ratios built from them must allow for null.
        /// </summary>
        private decimal? _sale_amt;
        private decimal? _sale_qty;
        private decimal? _avg_profit_amt;
        private decimal? _sale_amt_rate;
        private decimal? _sale_qty_rate;
        private decimal? _avg_profit_amt_rate;
        private decimal? _profit_rate;
        private decimal? _kb_sale_amt;
        private decimal? _item_count;
        
        /// <summary>
        /// The class number and name are the row's key, in place of the brand code and name used by
        /// the brand report.
        /// </summary>
        public string item_clsno { get { return _item_clsno; } set { _item_clsno = value; } }
        public string item_clsname { get { return _item_clsname; } set { _item_clsname = value; } }
        public string col_split { get { return _col_split; } set { _col_split = value; } }
        public decimal? sale_amt { get { return _sale_amt; } set { _sale_amt = value; } }
        public decimal? sale_qty { get { return _sale_qty; } set { _sale_qty = value; } }
        public decimal? avg_profit_amt { get { return _avg_profit_amt; } set { _avg_profit_amt = value; } }
        public decimal? sale_amt_rate { get { return _sale_amt_rate; } set { _sale_amt_rate = value; } }
        public decimal? sale_qty_rate { get { return _sale_qty_rate; } set { _sale_qty_rate = value; } }
        public decimal? avg_profit_amt_rate { get { return _avg_profit_amt_rate; } set { _avg_profit_amt_rate = value; } }
        public decimal? profit_rate { get { return _profit_rate; } set { _profit_rate = value; } }

        /// <summary>
        /// Neither field is given a default, so until something assigns them they read back as
        /// null.
        /// </summary>
        public decimal? kb_sale_amt { get { return _kb_sale_amt; } set { _kb_sale_amt = value; } }
        public decimal? item_count { get { return _item_count; } set { _item_count = value; } }
    }
}
