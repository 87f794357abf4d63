/*
 * Holds one row of the brand comparison report: brand code and name, nullable decimal quantity,
 * amount and profit for this month, the same month last year and the previous month, and four
 * growth ratios. Every property is a plain get/set over its own private field, named after the
 * query's column aliases.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSamePeriodComparativeBrandDTO : BaseReportDTO
    {
        private string _brand;
              public string item_brand { get { return _brand; } set { _brand = value; } }

        private string _brandname;
              public string item_brandname { get { return _brandname; } set { _brandname = value; } }

        private decimal? _samemonth_qty;
        public decimal? sameMonth_qty { get { return _samemonth_qty; } set { _samemonth_qty = value; } }

        private decimal? _prevMonth_qty;
        public decimal? prevMonth_qty { get { return _prevMonth_qty; } set { _prevMonth_qty = value; } }

        private decimal? _thismonth_qty;
        public decimal? thisMonth_qty { get { return _thismonth_qty; } set { _thismonth_qty = value; } }

        private decimal? _samemonth_amt;
        public decimal? sameMonth_amt { get { return _samemonth_amt; } set { _samemonth_amt = value; } }

        private decimal? _prevMonth_amt;
        public decimal? prevMonth_amt { get { return _prevMonth_amt; } set { _prevMonth_amt = value; } }

        private decimal? _thismonth_amt;
        public decimal? thisMonth_amt { get { return _thismonth_amt; } set { _thismonth_amt = value; } }

        private decimal? _samemonth_rat;
        /// <summary>
        /// Growth of this month's amount over last year's same month, computed as (this - same) /
        /// same, or 0 or 1 when the base is zero; 150 against 100 gives 0.5.
        /// </summary>
        public decimal? samemonth_rat { get { return _samemonth_rat; } set { _samemonth_rat = value; } }

        private decimal? _thismonth_rat;
        /// <summary>
        /// Growth of this month's amount over the previous month, under the same rule.
        /// </summary>
        public decimal? thismonth_rat { get { return _thismonth_rat; } set { _thismonth_rat = value; } }

        private decimal? _prevMonth_profitamt;
        public decimal? prevMonth_profitamt { get { return _prevMonth_profitamt; } set { _prevMonth_profitamt = value; } }

        private decimal? _thisMonth_profitamt;
        public decimal? thisMonth_profitamt { get { return _thisMonth_profitamt; } set { _thisMonth_profitamt = value; } }

        private decimal? _sameMonth_profitamt;
        public decimal? sameMonth_profitamt { get { return _sameMonth_profitamt; } set { _sameMonth_profitamt = value; } }

        private decimal? _samemonth_parat;
        /// <summary>
        /// The same two ratio rules applied to gross profit instead of amount.
        /// </summary>
        public decimal? samemonth_parat { get { return _samemonth_parat; } set { _samemonth_parat = value; } }

        private decimal? _thismonth_parat;
        public decimal? thismonth_parat { get { return _thismonth_parat; } set { _thismonth_parat = value; } }
    }
}
