/*
 * A flat record holding one VipSpepriceMaster entry, filled in and returned in the list of
 * VipSpepriceMasterResponse. It holds sheet identifiers, the validity period, operator, confirm
 * and stop details, and an ApprovalStatus. It also holds several optional quantity limits. Every
 * property just gets and sets its own field, with no validation. So a begin_date later than
 * end_date, or negative limits, are kept as given.
 */
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.eShopAPI {
	/// <summary>
	/// The Entity namespace import is needed only for the ApprovalStatus type of approve_flag.
	/// </summary>
	public class VipSpepriceMaster {
		private string _sheet_no;
		public string sheet_no {
			get {
				return this._sheet_no;
			}
			set {
				this._sheet_no = value;
			}
		}

		private string _sheet_memo;
		public string sheet_memo {
			get {
				return this._sheet_memo;
			}
			set {
				this._sheet_memo = value;
			}
		}

		/// <summary>
		/// begin_date and end_date are non-nullable, so unset values read as DateTime.MinValue
		/// rather than null.
		/// </summary>
		private DateTime _begin_date;
		public DateTime begin_date {
			get {
				return this._begin_date;
			}
			set {
				this._begin_date = value;
			}
		}

		private DateTime _end_date;
		public DateTime end_date {
			get {
				return this._end_date;
			}
			set {
				this._end_date = value;
			}
		}

		private string _vip_type;
		public string vip_type {
			get {
				return this._vip_type;
			}
			set {
				this._vip_type = value;
			}
		}

		private DateTime _oper_date;
		public DateTime oper_date {
			get {
				return this._oper_date;
			}
			set {
				this._oper_date = value;
			}
		}

		private string _oper_man;
		public string oper_man {
			get {
				return this._oper_man;
			}
			set {
				this._oper_man = value;
			}
		}

		/// <summary>
		/// confirm_date is nullable, unlike oper_date, so the lack of a confirmation time can be
		/// told apart from a real date.
		/// </summary>
		private DateTime? _confirm_date;
		public DateTime? confirm_date {
			get {
				return this._confirm_date;
			}
			set {
				this._confirm_date = value;
			}
		}

		private string _confirm_man;
		public string confirm_man {
			get {
				return this._confirm_man;
			}
			set {
				this._confirm_man = value;
			}
		}

		/// <summary>
		/// stop_date is likewise nullable, so null means no stop time was recorded.
		/// </summary>
		private DateTime? _stop_date;
		public DateTime? stop_date {
			get {
				return this._stop_date;
			}
			set {
				this._stop_date = value;
			}
		}

		private string _stop_man;
		public string stop_man {
			get {
				return this._stop_man;
			}
			set {
				this._stop_man = value;
			}
		}

		private ApprovalStatus _approve_flag;
		public ApprovalStatus approve_flag {
			get {
				return this._approve_flag;
			}
			set {
				this._approve_flag = value;
			}
		}

		private string _oper_branch;
		public string oper_branch {
			get {
				return this._oper_branch;
			}
			set {
				this._oper_branch = value;
			}
		}

		/// <summary>
		/// mode_type is a string and model_type further down is an int; they are two separate
		/// fields and neither is derived from the other.
		/// </summary>
		private string _mode_type;
		public string mode_type {
			get {
				return this._mode_type;
			}
			set {
				this._mode_type = value;
			}
		}

		/// <summary>
		/// The three limit quantities are nullable decimals, so null (no value) stays distinct from
		/// 0.
		/// </summary>
		private decimal? _total_limit_qty;
		public decimal? total_limit_qty {
			get {
				return this._total_limit_qty;
			}
			set {
				this._total_limit_qty = value;
			}
		}

		private decimal? _vip_limit_qty;
		public decimal? vip_limit_qty {
			get {
				return this._vip_limit_qty;
			}
			set {
				this._vip_limit_qty = value;
			}
		}

		private decimal? _day_limit_qty;
		public decimal? day_limit_qty {
			get {
				return this._day_limit_qty;
			}
			set {
				this._day_limit_qty = value;
			}
		}

		private int _model_type;
		public int model_type {
			get {
				return this._model_type;
			}
			set {
				this._model_type = value;
			}
		}

		private string _branch_no;
		public string branch_no {
			get {
				return this._branch_no;
			}
			set {
				this._branch_no = value;
			}
		}
	}
}
