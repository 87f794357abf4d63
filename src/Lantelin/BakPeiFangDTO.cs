/*
 * Carries one line of data between layers as a BaseEntityDTO subclass: item identity and names,
 * quantities, units, cost, loss rate, memo and grouping codes. Every property just reads or writes
 * its private backing field, with no validation, conversion or cross-field checks. Null strings
 * and any decimal values, including negative ones, are stored exactly as assigned, and unset
 * decimals read as 0.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class BakPeiFangDTO : BaseEntityDTO
    {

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
        /// Defaults to 0 when never assigned, so an unset quantity looks the same as a real zero.
        /// </summary>
        private decimal _item_qty;
        public decimal item_qty
        {
            get { return _item_qty; }
            set { _item_qty = value; }
        }
        private string _ass_unit;
        public string ass_unit
        {
            get { return _ass_unit; }
            set { _ass_unit = value; }
        }
        /// <summary>
        /// Its casing differs from the other properties, and changing it would change the public
        /// member name that callers see.
        /// </summary>
        private decimal _Unit_qty;
        public decimal Unit_qty
        {
            get
            {
                return _Unit_qty;
            }
            set
            {
                _Unit_qty = value;
            }
        }
        private string _unit_no;
        public string unit_no
        {
            get { return _unit_no; }
            set { _unit_no = value; }
        }
        private decimal _cost_price;
        public decimal cost_price
        {
            get { return _cost_price; }
            set { _cost_price = value; }
        }
        /// <summary>
        /// Stored as text while cost_price is a decimal, and nothing here converts between the two.
        /// </summary>
        private string _batch_cost;
        public string batch_cost
        {
            get { return _batch_cost; }
            set { _batch_cost = value; }
        }
        /// <summary>
        /// Takes any decimal, with no limit to a 0–1 or 0–100 range.
        /// </summary>
        private decimal _loserate;
        public decimal loserate
        {
            get { return _loserate; }
            set { _loserate = value; }
        }
        private string _memo;
        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }
        private string _comb_item_no;
        public string comb_item_no
        {
            get { return _comb_item_no; }
            set { _comb_item_no = value; }
        }
        private string _bom_no;
        public string bom_no
        {
            get { return _bom_no; }
            set { _bom_no = value; }
        }
        private string _branch_no;
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        /// <summary>
        /// Is set separately from ass_unit and Unit_qty, and nothing here keeps the three
        /// consistent.
        /// </summary>
        private decimal _ass_qty;
        public decimal ass_qty
        {
            get
            {
                return _ass_qty;
            }
            set
            {
                _ass_qty = value;
            }
        }
    }
}
