/*
 * Holds one row of a branch sales summary at item-class level: the branch and class codes with
 * their names, plus sold quantity, sales amount, average cost, profit and cost without tax. Each
 * public property reads and writes its own private backing field directly, with no checks or
 * conversions, on top of whatever BaseReportDTO adds.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBranchSaleSummaryClassDTO : BaseReportDTO
    {
        private string branch_noField;

        private string branch_nameField;

        private string item_clsnoField;

        private string item_clsnameField;

        /// <summary>
        /// The five figures are nullable decimals, so a row can carry no value at all rather than
        /// zero, and any code doing arithmetic on them has to handle null first.
        /// </summary>
        private decimal? so_qtyField;

        private decimal? so_amtField;

        private decimal? avg_cost_amtField;

        private decimal? avg_profit_amtField;

        private decimal? avg_cost_amt_notaxField;

        /// <summary>
        /// The public names are the ones that carry meaning outside the class; the same names are
        /// used as SQL column aliases by the item-level report in this folder, while the backing
        /// fields only add a Field suffix.
        /// </summary>
        public string branch_no
        {
            get
            {
                return this.branch_noField;
            }
            set
            {
                this.branch_noField = value;
            }
        }

        public string branch_name
        {
            get
            {
                return this.branch_nameField;
            }
            set
            {
                this.branch_nameField = value;
            }
        }

        public string item_clsno
        {
            get
            {
                return this.item_clsnoField;
            }
            set
            {
                this.item_clsnoField = value;
            }
        }

        public string item_clsname
        {
            get
            {
                return this.item_clsnameField;
            }
            set
            {
                this.item_clsnameField = value;
            }
        }

        public decimal? so_qty
        {
            get
            {
                return this.so_qtyField;
            }
            set
            {
                this.so_qtyField = value;
            }
        }

        public decimal? so_amt
        {
            get
            {
                return this.so_amtField;
            }
            set
            {
                this.so_amtField = value;
            }
        }

        public decimal? avg_cost_amt
        {
            get
            {
                return this.avg_cost_amtField;
            }
            set
            {
                this.avg_cost_amtField = value;
            }
        }

        public decimal? avg_profit_amt
        {
            get
            {
                return this.avg_profit_amtField;
            }
            set
            {
                this.avg_profit_amtField = value;
            }
        }

        public decimal? avg_cost_amt_notax
        {
            get
            {
                return this.avg_cost_amt_notaxField;
            }
            set
            {
                this.avg_cost_amt_notaxField = value;
            }
        }
    }
}
