/*
 * Holds one row of a summary report as a flat set of settable values: string codes and names for
 * branch, item, class, brand and supplier, plus nullable decimal quantities, amounts, prices and
 * rates. Every property only reads or writes its own private field, with no validation, rounding
 * or derived calculation. Whatever fills an instance decides every value, and readers get those
 * values back unchanged. No member depends on another, so properties can be set in any order.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Beyond what it inherits from BaseReportDTO and IKBDTO, the class adds only the fields and
    /// properties below. It declares no constructor, so a new instance starts with every string and
    /// every nullable decimal set to null.
    /// </summary>
    public class RptFreshItemJXCAnalysisSumDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// String backing fields for the row's identifying codes and display names; they stay null
        /// until a caller assigns them.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private string _item_no;
        private string _item_name;
        private string _item_clsno;
        private string _item_clsname;
        private string _item_brand;
        private string _brand_name;
        /// <summary>
        /// Nullable decimals keep null apart from zero, and C# lifted arithmetic carries null
        /// through. For example, init_qty 10 plus pi_qty null gives null rather than 10, so a
        /// caller summing these needs GetValueOrDefault or ?? 0.
        /// </summary>
        private decimal? _init_qty;
        private decimal? _init_amt;
        private decimal? _init_amt2;
        private decimal? _pi_qty;
        private decimal? _pi_amt;
        private decimal? _so_qty;
        private decimal? _so_amt;
        private decimal? _mi_qty;
        private decimal? _mi_amt;
        private decimal? _mo_qty;
        private decimal? _mo_amt;
        private decimal? _pos_qty;
        private decimal? _pos_amt;
        private decimal? _pos_ret_qty;
        private decimal? _pos_ret_amt;
        private decimal? _pos_send_qty;
        private decimal? _pos_send_amt;
        private decimal? _settle_qty;
        private decimal? _settle_amt;
        /// <summary>
        /// compute_settle_amt, nosettle_amt and settle_amt2 are stored independently of settle_amt;
        /// changing one here never updates the others.
        /// </summary>
        private decimal? _compute_settle_amt;
        private decimal? _nosettle_amt;
        private decimal? _settle_amt2;
        private decimal? _oo_qty;
        private decimal? _oo_amt;
        /// <summary>
        /// The average cost and profit amounts are stored values, not averages worked out from the
        /// quantity and amount fields above.
        /// </summary>
        private decimal? _avg_cost_amt;
        private decimal? _avg_profit_amt;
        private decimal? _cost_price;
        private decimal? _sale_price;
        private decimal? _purchase_tax;
        private decimal? _cost_change_amt;
        /// <summary>
        /// Branch class and supplier strings are separate fields, so a code and its name can
        /// disagree if a caller sets only one of them.
        /// </summary>
        private string _branch_clsno;
        private string _branch_clsname;
        private string _offline_memo;
        private string _main_supcust;
        private string _sup_name;
        /// <summary>
        /// The six pro_code strings are unrelated slots with no ordering or uniqueness rule;
        /// duplicates and nulls are accepted.
        /// </summary>
        private string _pro_code1;
        private string _pro_code2;
        private string _pro_code3;
        private string _pro_code4;
        private string _pro_code5;
        private string _pro_code6;
        /// <summary>
        /// sale_total and pi_amt_notax carry no enforced relation to the sale or pi_amt fields;
        /// both are taken as given.
        /// </summary>
        private decimal? _sale_total;
        private decimal? _pi_amt_notax;
        private decimal? _kb_sale_amt;
        /// <summary>
        /// No range or scale is enforced on these ratios. For example, 0.25 and 25 are both
        /// accepted, so the meaning depends on whoever fills the row.
        /// </summary>
        private decimal? _profit_per;
        private decimal? _jo_rate;
        private decimal? _rate;
        /// <summary>
        /// Each property is a plain pass-through to its field with no null check, so assigning null
        /// clears a value that was set earlier.
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }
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
        public string item_brand
        {
            get { return _item_brand; }
            set { _item_brand = value; }
        }
        public string brand_name
        {
            get { return _brand_name; }
            set { _brand_name = value; }
        }
        /// <summary>
        /// Opening quantity and amount for the row; init_amt and init_amt2 are two separate stored
        /// amounts, and neither is derived from the other.
        /// </summary>
        public decimal? init_qty
        {
            get { return _init_qty; }
            set { _init_qty = value; }
        }
        public decimal? init_amt
        {
            get { return _init_amt; }
            set { _init_amt = value; }
        }
        public decimal? init_amt2
        {
            get { return _init_amt2; }
            set { _init_amt2 = value; }
        }
        public decimal? pi_qty
        {
            get { return _pi_qty; }
            set { _pi_qty = value; }
        }
        public decimal? pi_amt
        {
            get { return _pi_amt; }
            set { _pi_amt = value; }
        }
        public decimal? so_qty
        {
            get { return _so_qty; }
            set { _so_qty = value; }
        }
        public decimal? so_amt
        {
            get { return _so_amt; }
            set { _so_amt = value; }
        }
        public decimal? mi_qty
        {
            get { return _mi_qty; }
            set { _mi_qty = value; }
        }
        public decimal? mi_amt
        {
            get { return _mi_amt; }
            set { _mi_amt = value; }
        }
        public decimal? mo_qty
        {
            get { return _mo_qty; }
            set { _mo_qty = value; }
        }
        public decimal? mo_amt
        {
            get { return _mo_amt; }
            set { _mo_amt = value; }
        }
        public decimal? pos_qty
        {
            get { return _pos_qty; }
            set { _pos_qty = value; }
        }
        public decimal? pos_amt
        {
            get { return _pos_amt; }
            set { _pos_amt = value; }
        }
        public decimal? pos_ret_qty
        {
            get { return _pos_ret_qty; }
            set { _pos_ret_qty = value; }
        }
        public decimal? pos_ret_amt
        {
            get { return _pos_ret_amt; }
            set { _pos_ret_amt = value; }
        }
        public decimal? pos_send_qty
        {
            get { return _pos_send_qty; }
            set { _pos_send_qty = value; }
        }
        public decimal? pos_send_amt
        {
            get { return _pos_send_amt; }
            set { _pos_send_amt = value; }
        }
        public decimal? settle_qty
        {
            get { return _settle_qty; }
            set { _settle_qty = value; }
        }
        public decimal? settle_amt
        {
            get { return _settle_amt; }
            set { _settle_amt = value; }
        }
        /// <summary>
        /// The getter returns only what was stored. It never computes a value from settle_qty,
        /// settle_amt or cost_price, so an unset value reads as null even when those are present.
        /// </summary>
        public decimal? compute_settle_amt
        {
            get { return _compute_settle_amt; }
            set { _compute_settle_amt = value; }
        }
        public decimal? nosettle_amt
        {
            get { return _nosettle_amt; }
            set { _nosettle_amt = value; }
        }
        public decimal? settle_amt2
        {
            get { return _settle_amt2; }
            set { _settle_amt2 = value; }
        }
        public decimal? oo_qty
        {
            get { return _oo_qty; }
            set { _oo_qty = value; }
        }
        public decimal? oo_amt
        {
            get { return _oo_amt; }
            set { _oo_amt = value; }
        }
        /// <summary>
        /// Returns the stored average cost as set. Dividing an amount by a quantity is left to
        /// whoever fills the row, which avoids any division-by-zero case here.
        /// </summary>
        public decimal? avg_cost_amt
        {
            get { return _avg_cost_amt; }
            set { _avg_cost_amt = value; }
        }
        public decimal? avg_profit_amt
        {
            get { return _avg_profit_amt; }
            set { _avg_profit_amt = value; }
        }
        public decimal? cost_price
        {
            get { return _cost_price; }
            set { _cost_price = value; }
        }
        public decimal? sale_price
        {
            get { return _sale_price; }
            set { _sale_price = value; }
        }
        public decimal? purchase_tax
        {
            get { return _purchase_tax; }
            set { _purchase_tax = value; }
        }
        public decimal? cost_change_amt
        {
            get { return _cost_change_amt; }
            set { _cost_change_amt = value; }
        }
        /// <summary>
        /// Branch class code, kept apart from branch_no; nothing here checks that the two belong
        /// together.
        /// </summary>
        public string branch_clsno
        {
            get { return _branch_clsno; }
            set { _branch_clsno = value; }
        }
        public string branch_clsname
        {
            get { return _branch_clsname; }
            set { _branch_clsname = value; }
        }
        public string offline_memo
        {
            get { return _offline_memo; }
            set { _offline_memo = value; }
        }
        public string main_supcust
        {
            get { return _main_supcust; }
            set { _main_supcust = value; }
        }
        public string sup_name
        {
            get { return _sup_name; }
            set { _sup_name = value; }
        }
        /// <summary>
        /// First of six independent code slots; setting pro_code1 has no effect on pro_code2
        /// through pro_code6.
        /// </summary>
        public string pro_code1
        {
            get { return _pro_code1; }
            set { _pro_code1 = value; }
        }
        public string pro_code2
        {
            get { return _pro_code2; }
            set { _pro_code2 = value; }
        }
        public string pro_code3
        {
            get { return _pro_code3; }
            set { _pro_code3 = value; }
        }
        public string pro_code4
        {
            get { return _pro_code4; }
            set { _pro_code4 = value; }
        }
        public string pro_code5
        {
            get { return _pro_code5; }
            set { _pro_code5 = value; }
        }
        public string pro_code6
        {
            get { return _pro_code6; }
            set { _pro_code6 = value; }
        }
        /// <summary>
        /// Stored sale total; it is not recomputed from pos_amt, so after changing a sales field
        /// the caller must update this too if the row should stay consistent.
        /// </summary>
        public decimal? sale_total
        {
            get { return _sale_total; }
            set { _sale_total = value; }
        }
        public decimal? pi_amt_notax
        {
            get { return _pi_amt_notax; }
            set { _pi_amt_notax = value; }
        }
        public decimal? kb_sale_amt
        {
            get { return _kb_sale_amt; }
            set { _kb_sale_amt = value; }
        }
        /// <summary>
        /// Stored profit ratio; it is not calculated from the amount fields, so a zero sales amount
        /// causes no error here.
        /// </summary>
        public decimal? profit_per
        {
            get { return _profit_per; }
            set { _profit_per = value; }
        }
        public decimal? jo_rate
        {
            get { return _jo_rate; }
            set { _jo_rate = value; }
        }
        /// <summary>
        /// Last property of the row, a plain stored rate like jo_rate, with no bounds or rounding
        /// applied on set.
        /// </summary>
        public decimal? rate
        {
            get { return _rate; }
            set { _rate = value; }
        }
    }
}
