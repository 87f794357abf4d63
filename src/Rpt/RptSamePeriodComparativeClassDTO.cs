/*
 * Holds one row of the class comparison report. Each row has the class code and name, then
 * quantity, net sales amount and gross profit for this month, the previous month and the same
 * month a year earlier, plus four change ratios. Property names match the column aliases in the
 * report SQL, including their mixed casing, so renaming one side alone breaks the match. Every
 * numeric value is a nullable decimal kept in its own private field.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSamePeriodComparativeClassDTO : BaseReportDTO
    {
        private string _itemclsno;
        public string item_clsno { get { return _itemclsno; } set { _itemclsno = value; } }

        private string _itemclsname;
        public string item_clsname { get { return _itemclsname; } set { _itemclsname = value; } }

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

        /// <summary>
        /// Ratios are fractions, not percentages: 0.2 means up by a fifth. The value is 1 when the
        /// earlier amount is 0 and the current one is not.
        /// </summary>
        private decimal? _samemonth_rat;
        public decimal? samemonth_rat { get { return _samemonth_rat; } set { _samemonth_rat = value; } }

        private decimal? _thismonth_rat;
        public decimal? thismonth_rat { get { return _thismonth_rat; } set { _thismonth_rat = value; } }

        private decimal? _prevMonth_profitamt;
        public decimal? prevMonth_profitamt { get { return _prevMonth_profitamt; } set { _prevMonth_profitamt = value; } }

        private decimal? _thisMonth_profitamt;
        public decimal? thisMonth_profitamt { get { return _thisMonth_profitamt; } set { _thisMonth_profitamt = value; } }

        private decimal? _sameMonth_profitamt;
        public decimal? sameMonth_profitamt { get { return _sameMonth_profitamt; } set { _sameMonth_profitamt = value; } }

        /// <summary>
        /// These are the same two ratios computed on gross profit instead of sales amount.
        /// </summary>
        private decimal? _samemonth_parat;
        public decimal? samemonth_parat { get { return _samemonth_parat; } set { _samemonth_parat = value; } }

        private decimal? _thismonth_parat;
        public decimal? thismonth_parat { get { return _thismonth_parat; } set { _thismonth_parat = value; } }
    }
}
