/*
 * Carries one row of the per-branch, per-item sales summary built by
 * RptBranchSaleSummaryItemAppService, whose query aliases match these property names one for one.
 * Each property is a plain get/set over a private backing field, with no validation.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary> 
    /// 门店销售汇总数据传输对象
    /// </summary> 
    public class RptBranchSaleSummaryItemDTO : BaseReportDTO
    {
        private string branch_noField;

        private string branch_nameField;

        private string item_noField;

        private string item_nameField;

        /// <summary>
        /// The query wraps every figure's sum in isnull(...,0), so rows it returns carry zero
        /// rather than null. Quantity is net of returns plus sent quantity, and in the default
        /// query it also includes so_qty.
        /// </summary>
        private decimal? so_qtyField;

        private decimal? so_amtField;

        private decimal? avg_cost_amtField;

        private decimal? avg_profit_amtField;

        /// <summary>
        /// item_subname is read from the item record and is one of the query's grouping columns.
        /// </summary>
        private string item_subnameField;

        private decimal? avg_cost_amt_notaxField;

        /// <summary>
        /// The query groups on branch number and name together with item number, name and subname,
        /// so each such combination appears in one row.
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

        public string item_no
        {
            get
            {
                return this.item_noField;
            }
            set
            {
                this.item_noField = value;
            }
        }

        public string item_name
        {
            get
            {
                return this.item_nameField;
            }
            set
            {
                this.item_nameField = value;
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


        public string item_subname
        {
            get
            {
                return this.item_subnameField;
            }
            set
            {
                this.item_subnameField = value;
            }
        }



        /// <summary>
        /// This is the sum, over the day rows, of each row's average cost divided by one plus the
        /// item's purchase_tax; for example, 226 at tax 0.13 gives 200.
        /// </summary>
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
