/*
 * Holds one report row as a flat set of properties: text keys and labels for a branch, an item,
 * its class, brand and supplier, then nullable decimal quantities, amounts, prices and ratios.
 * Each property reads and writes its own private backing field with no validation, conversion or
 * derived logic. Whatever code fills the row decides every value, and nothing here recomputes it.
 * Fields that are never set stay null, so a missing figure can be told apart from a zero.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Transactions;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Rpt
{
		/// <summary>
		/// Any members that BaseReportDTO or IKBDTO require must come from the base class or from
		/// the properties below, since nothing else is defined here.
		/// </summary>
		public class RptFreshItemJXCAnalysisDTO:BaseReportDTO,IKBDTO
	{						
		/// <summary>
		/// Strings start as null, not empty, so code that groups or sorts by branch_no should
		/// expect rows whose key was never set.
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
		
		/// <summary>
		/// oper_date is held as text rather than a date type, so the setting code decides its
		/// format; ordinal string comparison would put "9" after "10".
		/// </summary>
		private string _oper_date;
		public string oper_date
		{
			get { return _oper_date; }
			set { _oper_date = value; }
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
		
		private string _item_brand;
		public string item_brand
		{
			get { return _item_brand; }
			set { _item_brand = value; }
		}
		
		private string _brand_name;
		public string brand_name
		{
			get { return _brand_name; }
			set { _brand_name = value; }
		}
		
		/// <summary>
		/// The figures from here on are decimal? and start as null; C# lifted addition turns 5 +
		/// null into null, not 5, so totals across rows need ?? 0 on each field.
		/// </summary>
		private decimal? _init_qty;
		public decimal? init_qty
		{
			get { return _init_qty; }
			set { _init_qty = value; }
		}
		
		private decimal? _init_amt;
		public decimal? init_amt
		{
			get { return _init_amt; }
			set { _init_amt = value; }
		}
		
		private decimal? _init_amt2;
		public decimal? init_amt2
		{
			get { return _init_amt2; }
			set { _init_amt2 = value; }
		}		
		
		/// <summary>
		/// Quantities and amounts come in separate pairs such as pi_qty and pi_amt, and nothing
		/// links them, so an amount is never checked against its quantity.
		/// </summary>
		private decimal? _pi_qty;
		public decimal? pi_qty
		{
			get { return _pi_qty; }
			set { _pi_qty = value; }
		}
		
		private decimal? _pi_amt;
		public decimal? pi_amt
		{
			get { return _pi_amt; }
			set { _pi_amt = value; }
		}		
		
		private decimal? _so_qty;
		public decimal? so_qty
		{
			get { return _so_qty; }
			set { _so_qty = value; }
		}
		
		private decimal? _so_amt;
		public decimal? so_amt
		{
			get { return _so_amt; }
			set { _so_amt = value; }
		}		
		
		private decimal? _mi_qty;
		public decimal? mi_qty
		{
			get { return _mi_qty; }
			set { _mi_qty = value; }
		}
		
		private decimal? _mi_amt;
		public decimal? mi_amt
		{
			get { return _mi_amt; }
			set { _mi_amt = value; }
		}		
		
		private decimal? _mo_qty;
		public decimal? mo_qty
		{
			get { return _mo_qty; }
			set { _mo_qty = value; }
		}
		
		private decimal? _mo_amt;
		public decimal? mo_amt
		{
			get { return _mo_amt; }
			set { _mo_amt = value; }
		}		
		
		private decimal? _pos_qty;
		public decimal? pos_qty
		{
			get { return _pos_qty; }
			set { _pos_qty = value; }
		}
		
		private decimal? _pos_amt;
		public decimal? pos_amt
		{
			get { return _pos_amt; }
			set { _pos_amt = value; }
		}		
		
		/// <summary>
		/// The return pair is stored beside pos_qty and pos_amt with no sign rule, so the filling
		/// code decides whether returns are negative or subtracted later.
		/// </summary>
		private decimal? _pos_ret_qty;
		public decimal? pos_ret_qty
		{
			get { return _pos_ret_qty; }
			set { _pos_ret_qty = value; }
		}
		
		private decimal? _pos_ret_amt;
		public decimal? pos_ret_amt
		{
			get { return _pos_ret_amt; }
			set { _pos_ret_amt = value; }
		}		
		
		private decimal? _pos_send_qty;
		public decimal? pos_send_qty
		{
			get { return _pos_send_qty; }
			set { _pos_send_qty = value; }
		}
		
		private decimal? _pos_send_amt;
		public decimal? pos_send_amt
		{
			get { return _pos_send_amt; }
			set { _pos_send_amt = value; }
		}		
		
		private decimal? _settle_qty;
		public decimal? settle_qty
		{
			get { return _settle_qty; }
			set { _settle_qty = value; }
		}
		
		private decimal? _settle_amt;
		public decimal? settle_amt
		{
			get { return _settle_amt; }
			set { _settle_amt = value; }
		}		
		
		/// <summary>
		/// compute_settle_amt is a plain stored value like settle_amt; no calculation happens in
		/// this class, so it stays null until assigned.
		/// </summary>
		private decimal? _compute_settle_amt;
		public decimal? compute_settle_amt
		{
			get { return _compute_settle_amt; }
			set { _compute_settle_amt = value; }
		}
		
		private decimal? _nosettle_amt;
		public decimal? nosettle_amt
		{
			get { return _nosettle_amt; }
			set { _nosettle_amt = value; }
		}		
		
		private decimal? _settle_amt2;
		public decimal? settle_amt2
		{
			get { return _settle_amt2; }
			set { _settle_amt2 = value; }
		}			
		
		private decimal? _oo_qty;
		public decimal? oo_qty
		{
			get { return _oo_qty; }
			set { _oo_qty = value; }
		}
		
		private decimal? _oo_amt;
		public decimal? oo_amt
		{
			get { return _oo_amt; }
			set { _oo_amt = value; }
		}		
		
		/// <summary>
		/// The averages are not derived from the totals above, so a row whose amounts change keeps
		/// its old averages until they are set again.
		/// </summary>
		private decimal? _avg_cost_amt;
		public decimal? avg_cost_amt
		{
			get { return _avg_cost_amt; }
			set { _avg_cost_amt = value; }
		}
		
		private decimal? _avg_profit_amt;
		public decimal? avg_profit_amt
		{
			get { return _avg_profit_amt; }
			set { _avg_profit_amt = value; }
		}
		
		private decimal? _cost_price;
		public decimal? cost_price
		{
			get { return _cost_price; }
			set { _cost_price = value; }
		}
		
		private decimal? _sale_price;
		public decimal? sale_price
		{
			get { return _sale_price; }
			set { _sale_price = value; }
		}
		
		private decimal? _purchase_tax;
		public decimal? purchase_tax
		{
			get { return _purchase_tax; }
			set { _purchase_tax = value; }
		}
		
		private decimal? _cost_change_amt;
		public decimal? cost_change_amt
		{
			get { return _cost_change_amt; }
			set { _cost_change_amt = value; }
		}		
		
		private string _branch_clsno;
		public string branch_clsno
		{
			get { return _branch_clsno; }
			set { _branch_clsno = value; }
		}
		
		private string _branch_clsname;
		public string branch_clsname
		{
			get { return _branch_clsname; }
			set { _branch_clsname = value; }
		}
		
		private string _offline_memo;
		public string offline_memo
		{
			get { return _offline_memo; }
			set { _offline_memo = value; }
		}
		
		private string _main_supcust;
		public string main_supcust
		{
			get { return _main_supcust; }
			set { _main_supcust = value; }
		}
		
		private string _sup_name;
		public string sup_name
		{
			get { return _sup_name; }
			set { _sup_name = value; }
		}
		
		/// <summary>
		/// The six pro_code fields are separate slots rather than a collection, so code that walks
		/// them must name each one; an unused slot is null.
		/// </summary>
		private string _pro_code1;
		public string pro_code1
		{
			get { return _pro_code1; }
			set { _pro_code1 = value; }
		}
		
		private string _pro_code2;
		public string pro_code2
		{
			get { return _pro_code2; }
			set { _pro_code2 = value; }
		}
		
		private string _pro_code3;
		public string pro_code3
		{
			get { return _pro_code3; }
			set { _pro_code3 = value; }
		}
		
		private string _pro_code4;
		public string pro_code4
		{
			get { return _pro_code4; }
			set { _pro_code4 = value; }
		}
		
		private string _pro_code5;
		public string pro_code5
		{
			get { return _pro_code5; }
			set { _pro_code5 = value; }
		}
		
		private string _pro_code6;
		public string pro_code6
		{
			get { return _pro_code6; }
			set { _pro_code6 = value; }
		}
		
		/// <summary>
		/// sale_total and kb_sale_amt are independent fields; neither is computed here from so_amt,
		/// pos_amt or each other.
		/// </summary>
		private decimal? _sale_total;
		public decimal? sale_total
		{
			get { return _sale_total; }
			set { _sale_total = value; }
		}		
		
		private decimal? _pi_amt_notax;
		public decimal? pi_amt_notax
		{
			get { return _pi_amt_notax; }
			set { _pi_amt_notax = value; }
		}		
		
		private decimal? _kb_sale_amt;
		public decimal? kb_sale_amt
		{
			get { return _kb_sale_amt; }
			set { _kb_sale_amt = value; }
		}
		
		/// <summary>
		/// The setters for profit_per, jo_rate and rate accept any decimal, including negatives or
		/// null, and enforce no scale such as 0 to 1 versus 0 to 100, so producers and consumers
		/// must agree on one.
		/// </summary>
		private decimal? _profit_per;
		public decimal? profit_per
		{
			get { return _profit_per; }
			set { _profit_per = value; }
		}
		
		private decimal? _jo_rate;
		public decimal? jo_rate
		{
			get { return _jo_rate; }
			set { _jo_rate = value; }
		}		
		
		private decimal? _rate;
		public decimal? rate
		{
			get { return _rate; }
			set { _rate = value; }
		}		

	}
}
