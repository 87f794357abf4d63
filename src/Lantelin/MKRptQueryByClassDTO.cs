/*
 * Holds one row of the item-class summary, with one property per column alias of the class summary
 * query, including the computed tax_money and NoTax_money. The numeric totals are decimal? so that
 * a NULL SUM stays null.
 */
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MKRptQueryByClassDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        private string _item_clsno;
        private string _item_clsname;
        private decimal? _real_qty;
        private decimal? _mrin_money;
        /// <summary>
        /// Filled from the msale_money alias; the totals row sums the same value under the name
        /// sale_money.
        /// </summary>
        private decimal? _msale_money;
        private decimal? _tax_money;
        private decimal? _NoTax_money;
 
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        public decimal? real_qty
        {
            get { return _real_qty; }
            set { _real_qty = value; }
        }

        public decimal? mrin_money
        {
            get { return _mrin_money; }
            set { _mrin_money = value; }
        }

        public decimal? msale_money
        {
            get { return _msale_money; }
            set { _msale_money = value; }
        }

        public decimal? tax_money
        {
            get { return _tax_money; }
            set { _tax_money = value; }
        }

        public decimal? NoTax_money
        {
          get { return _NoTax_money; }
          set { _NoTax_money = value; }
        }
    }
}
