/*
 * Holds one row of the branch sales summary. Branch and item identity are strings, and quantity,
 * sale amount, cost and profit figures are nullable decimals. The five decimal property names are
 * the same column names the summary service totals in GetSumSqlString and GetSumDictionary.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;

    public class RptBranchSaleSummaryBranchDTO : BaseReportDTO
    {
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
        /// The figures are nullable, so a row without a value keeps null instead of 0. This matters
        /// when totals are taken over these columns.
        /// </summary>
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

        private decimal? _avg_cost_amt_notax;
        public decimal? avg_cost_amt_notax
        {
            get
            {
                return _avg_cost_amt_notax;
            }

            set
            {
                _avg_cost_amt_notax = value;
            }
        }
    }
}
