/*
 * Holds one row of the yearly operator target report. Its properties are named after the aliases
 * in RptTargetOperYearAppService's query, and yearper and profit_amtper hold actual over target,
 * or 1 when the target is null or zero.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
	public class RptTargetOperYearDTO : BaseReportDTO
	{
		/// <summary>
		/// For yearly targets, year_month keeps its name but holds the four-character year that the
		/// query compares against.
		/// </summary>
		private string _year_month;
		private string _code_id;
		private string _codeName;
		private decimal? _targetamt;
		private decimal? _yearamt;
		private decimal? _yearper;
		private decimal? _targetprofit_amt;
		private decimal? _profit_amt;
		private decimal? _profit_amtper;
		public string year_month { get { return _year_month; } set { _year_month = value; } }
		public string code_id { get { return _code_id; } set { _code_id = value; } }
		public string codeName { get { return _codeName; } set { _codeName = value; } }
		public decimal? targetamt { get { return _targetamt; } set { _targetamt = value; } }
		public decimal? yearamt { get { return _yearamt; } set { _yearamt = value; } }
		public decimal? yearper { get { return _yearper; } set { _yearper = value; } }
		public decimal? targetprofit_amt { get { return _targetprofit_amt; } set { _targetprofit_amt = value; } }
		public decimal? profit_amt { get { return _profit_amt; } set { _profit_amt = value; } }
		public decimal? profit_amtper { get { return _profit_amtper; } set { _profit_amtper = value; } }

	}
}
