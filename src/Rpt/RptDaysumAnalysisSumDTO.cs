/*
 * Holds one report row as a mutable set of values: text columns for branch, item, class, brand and
 * supplier, six pro_code slots, and nullable decimal quantity and amount columns. Every property
 * reads or writes its own private backing field, with no validation, rounding, defaulting or
 * calculation between fields. Whatever code fills the object decides every value and any
 * consistency between them. Each instance keeps its own state, and nothing is static. The class
 * derives from BaseReportDTO and implements IKBDTO.
 */
namespace EVMETOR.ESHOP5.Application.Rpt{
public class RptDaysumAnalysisSumDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO, EVMETOR.ESHOP5.Application.Rpt.IKBDTO
{
/// <summary>
/// Text columns hold null until assigned. The setters store the value as given, so an empty string
/// and null stay distinct.
/// </summary>
string _branch_no;
string _branch_name;
string _item_no;
string _item_name;
string _item_clsno;
string _item_clsname;
string _item_brand;
string _brand_name;
/// <summary>
/// Numeric columns are decimal?, so a column that was never set reads as null, not 0. With C#
/// lifted operators, 5m + null gives null, so a row is counted as 0 in a total only when the caller
/// coalesces, as in init_qty ?? 0.
/// </summary>
decimal? _init_qty;
decimal? _init_amt;
decimal? _init_amt2;
decimal? _pi_qty;
decimal? _pi_amt;
decimal? _so_qty;
decimal? _so_amt;
decimal? _mi_qty;
decimal? _mi_amt;
decimal? _mo_qty;
decimal? _mo_amt;
decimal? _pos_qty;
decimal? _pos_amt;
decimal? _pos_ret_qty;
decimal? _pos_ret_amt;
decimal? _pos_send_qty;
decimal? _pos_send_amt;
decimal? _settle_qty;
decimal? _settle_amt;
/// <summary>
/// compute_settle_amt and nosettle_amt are stored apart from settle_amt, and nothing here computes
/// one from another.
/// </summary>
decimal? _compute_settle_amt;
decimal? _nosettle_amt;
decimal? _settle_amt2;
decimal? _oo_qty;
decimal? _oo_amt;
decimal? _avg_cost_amt;
decimal? _avg_profit_amt;
/// <summary>
/// cost_price and sale_price are stored as given, and avg_cost_amt and avg_profit_amt are not
/// derived from them in this class.
/// </summary>
decimal? _cost_price;
decimal? _sale_price;
/// <summary>
/// purchase_tax is a stored value only, and pi_amt_notax is not calculated from pi_amt and this tax
/// here.
/// </summary>
decimal? _purchase_tax;
decimal? _cost_change_amt;
string _branch_clsno;
string _branch_clsname;
string _offline_memo;
string _main_supcust;
string _sup_name;
/// <summary>
/// The six code slots are handled identically, and each is set and read on its own.
/// </summary>
string _pro_code1;
string _pro_code2;
string _pro_code3;
string _pro_code4;
string _pro_code5;
string _pro_code6;
decimal? _sale_total;
decimal? _pi_amt_notax;
decimal? _kb_sale_amt;

/// <summary>
/// Each property below passes straight through to the field with the same name plus a leading
/// underscore, so a change to a field's type must be matched in its property.
/// </summary>
public string branch_no {
	get {
		return this._branch_no;
	}
	set {
		this._branch_no = value;
	}
}

public string branch_name {
	get {
		return this._branch_name;
	}
	set {
		this._branch_name = value;
	}
}

public string item_no {
	get {
		return this._item_no;
	}
	set {
		this._item_no = value;
	}
}

public string item_name {
	get {
		return this._item_name;
	}
	set {
		this._item_name = value;
	}
}

public string item_clsno {
	get {
		return this._item_clsno;
	}
	set {
		this._item_clsno = value;
	}
}

public string item_clsname {
	get {
		return this._item_clsname;
	}
	set {
		this._item_clsname = value;
	}
}

public string item_brand {
	get {
		return this._item_brand;
	}
	set {
		this._item_brand = value;
	}
}

public string brand_name {
	get {
		return this._brand_name;
	}
	set {
		this._brand_name = value;
	}
}

/// <summary>
/// Quantities and amounts come in pairs such as init_qty and init_amt, but neither setter checks
/// the other, so a row can hold an amount with a null quantity.
/// </summary>
public decimal? init_qty {
	get {
		return this._init_qty;
	}
	set {
		this._init_qty = value;
	}
}

public decimal? init_amt {
	get {
		return this._init_amt;
	}
	set {
		this._init_amt = value;
	}
}

public decimal? init_amt2 {
	get {
		return this._init_amt2;
	}
	set {
		this._init_amt2 = value;
	}
}

public decimal? pi_qty {
	get {
		return this._pi_qty;
	}
	set {
		this._pi_qty = value;
	}
}

public decimal? pi_amt {
	get {
		return this._pi_amt;
	}
	set {
		this._pi_amt = value;
	}
}

public decimal? so_qty {
	get {
		return this._so_qty;
	}
	set {
		this._so_qty = value;
	}
}

public decimal? so_amt {
	get {
		return this._so_amt;
	}
	set {
		this._so_amt = value;
	}
}

public decimal? mi_qty {
	get {
		return this._mi_qty;
	}
	set {
		this._mi_qty = value;
	}
}

public decimal? mi_amt {
	get {
		return this._mi_amt;
	}
	set {
		this._mi_amt = value;
	}
}

public decimal? mo_qty {
	get {
		return this._mo_qty;
	}
	set {
		this._mo_qty = value;
	}
}

public decimal? mo_amt {
	get {
		return this._mo_amt;
	}
	set {
		this._mo_amt = value;
	}
}

public decimal? pos_qty {
	get {
		return this._pos_qty;
	}
	set {
		this._pos_qty = value;
	}
}

public decimal? pos_amt {
	get {
		return this._pos_amt;
	}
	set {
		this._pos_amt = value;
	}
}

public decimal? pos_ret_qty {
	get {
		return this._pos_ret_qty;
	}
	set {
		this._pos_ret_qty = value;
	}
}

public decimal? pos_ret_amt {
	get {
		return this._pos_ret_amt;
	}
	set {
		this._pos_ret_amt = value;
	}
}

public decimal? pos_send_qty {
	get {
		return this._pos_send_qty;
	}
	set {
		this._pos_send_qty = value;
	}
}

public decimal? pos_send_amt {
	get {
		return this._pos_send_amt;
	}
	set {
		this._pos_send_amt = value;
	}
}

public decimal? settle_qty {
	get {
		return this._settle_qty;
	}
	set {
		this._settle_qty = value;
	}
}

public decimal? settle_amt {
	get {
		return this._settle_amt;
	}
	set {
		this._settle_amt = value;
	}
}

public decimal? compute_settle_amt {
	get {
		return this._compute_settle_amt;
	}
	set {
		this._compute_settle_amt = value;
	}
}

public decimal? nosettle_amt {
	get {
		return this._nosettle_amt;
	}
	set {
		this._nosettle_amt = value;
	}
}

/// <summary>
/// settle_amt2 is a separate field from settle_amt, and setting one leaves the other unchanged.
/// </summary>
public decimal? settle_amt2 {
	get {
		return this._settle_amt2;
	}
	set {
		this._settle_amt2 = value;
	}
}

public decimal? oo_qty {
	get {
		return this._oo_qty;
	}
	set {
		this._oo_qty = value;
	}
}

public decimal? oo_amt {
	get {
		return this._oo_amt;
	}
	set {
		this._oo_amt = value;
	}
}

public decimal? avg_cost_amt {
	get {
		return this._avg_cost_amt;
	}
	set {
		this._avg_cost_amt = value;
	}
}

public decimal? avg_profit_amt {
	get {
		return this._avg_profit_amt;
	}
	set {
		this._avg_profit_amt = value;
	}
}

public decimal? cost_price {
	get {
		return this._cost_price;
	}
	set {
		this._cost_price = value;
	}
}

public decimal? sale_price {
	get {
		return this._sale_price;
	}
	set {
		this._sale_price = value;
	}
}

public decimal? purchase_tax {
	get {
		return this._purchase_tax;
	}
	set {
		this._purchase_tax = value;
	}
}

public decimal? cost_change_amt {
	get {
		return this._cost_change_amt;
	}
	set {
		this._cost_change_amt = value;
	}
}

public string branch_clsno {
	get {
		return this._branch_clsno;
	}
	set {
		this._branch_clsno = value;
	}
}

public string branch_clsname {
	get {
		return this._branch_clsname;
	}
	set {
		this._branch_clsname = value;
	}
}

public string offline_memo {
	get {
		return this._offline_memo;
	}
	set {
		this._offline_memo = value;
	}
}

public string main_supcust {
	get {
		return this._main_supcust;
	}
	set {
		this._main_supcust = value;
	}
}

public string sup_name {
	get {
		return this._sup_name;
	}
	set {
		this._sup_name = value;
	}
}

public string pro_code1 {
	get {
		return this._pro_code1;
	}
	set {
		this._pro_code1 = value;
	}
}

public string pro_code2 {
	get {
		return this._pro_code2;
	}
	set {
		this._pro_code2 = value;
	}
}

public string pro_code3 {
	get {
		return this._pro_code3;
	}
	set {
		this._pro_code3 = value;
	}
}

public string pro_code4 {
	get {
		return this._pro_code4;
	}
	set {
		this._pro_code4 = value;
	}
}

public string pro_code5 {
	get {
		return this._pro_code5;
	}
	set {
		this._pro_code5 = value;
	}
}

public string pro_code6 {
	get {
		return this._pro_code6;
	}
	set {
		this._pro_code6 = value;
	}
}

/// <summary>
/// sale_total is stored as given and is not summed from pos_amt, so_amt or any other amount column
/// by this class.
/// </summary>
public decimal? sale_total {
	get {
		return this._sale_total;
	}
	set {
		this._sale_total = value;
	}
}

public decimal? pi_amt_notax {
	get {
		return this._pi_amt_notax;
	}
	set {
		this._pi_amt_notax = value;
	}
}

/// <summary>
/// kb_sale_amt is the last column, and like the others it stays null until a caller assigns it.
/// </summary>
public decimal? kb_sale_amt {
	get {
		return this._kb_sale_amt;
	}
	set {
		this._kb_sale_amt = value;
	}
}

}

}
