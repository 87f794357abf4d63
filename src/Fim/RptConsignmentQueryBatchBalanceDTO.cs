/*
 * Holds one row of the consignment batch balance report, with one property for each column alias
 * that RptConsignmentQueryBatchBalanceAppService selects except flow_id. Each public lowercase
 * property wraps a private field whose name differs from it only by capital letters, and neither
 * accessor does any checking.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Quantities, prices, spec and tax are decimal? and the date is DateTime?, so a NULL column
    /// can be held as null. For example, the item columns are NULL for a batch row with no matching
    /// t_bd_item_info row under the LEFT JOIN.
    /// </summary>
    public class RptConsignmentQueryBatchBalanceDTO : BaseReportDTO
    {
        /// <summary>
        /// Renaming a backing field only touches its own property's accessors, whereas renaming a
        /// property changes the name that the query alias must match.
        /// </summary>
        private string branch_No;
        private string branch_Name;
        private string supcust_No;
        private string supcust_Name;
        private string item_ClsNo;
        private string item_ClsName;
        private string item_No;
        private string item_Name;
        private decimal? settle_Qty;
        private decimal? settle_Price;
        private decimal? settle_Amt;
        private string batch_No;
        private DateTime? oper_Date;
        private string trans_No;
        private string supcust_Sale_Way;
        private decimal? purchase_Spec;
        private decimal? purchase_Tax;
        private string unit_No;
        private string item_Size;
        private string product_Area;
        public string branch_no
        {
            get
            {
                return branch_No;
            }
            set
            {
                branch_No = value;
            }
        }
        public string branch_name
        {
            get
            {
                return branch_Name;
            }
            set
            {
                branch_Name = value;
            }
        }
        public string supcust_no
        {
            get
            {
                return supcust_No;
            }
            set
            {
                supcust_No = value;
            }
        }
        public string supcust_name
        {
            get
            {
                return supcust_Name;
            }
            set
            {
                supcust_Name = value;
            }
        }
        public string item_clsno
        {
            get
            {
                return item_ClsNo;
            }
            set
            {
                item_ClsNo = value;
            }
        }
        public string item_clsname
        {
            get
            {
                return item_ClsName;
            }
            set
            {
                item_ClsName = value;
            }
        }
        public string item_no
        {
            get
            {
                return item_No;
            }
            set
            {
                item_No = value;
            }
        }
        public string item_name
        {
            get
            {
                return item_Name;
            }
            set
            {
                item_Name = value;
            }
        }
        public decimal? settle_qty
        {
            get
            {
                return settle_Qty;
            }
            set
            {
                settle_Qty = value;
            }
        }
        /// <summary>
        /// Carries a.in_price from the batch table under the settle_price alias.
        /// </summary>
        public decimal? settle_price
        {
            get
            {
                return settle_Price;
            }
            set
            {
                settle_Price = value;
            }
        }
        /// <summary>
        /// Filled with the per-row product settle_qty * in_price computed in SQL. The setter stores
        /// whatever it is given and does not recompute the value from the two properties above.
        /// </summary>
        public decimal? settle_amt
        {
            get
            {
                return settle_Amt;
            }
            set
            {
                settle_Amt = value;
            }
        }
        public string batch_no
        {
            get
            {
                return batch_No;
            }
            set
            {
                batch_No = value;
            }
        }
        /// <summary>
        /// oper_date is the batch column that the report's date range filters on.
        /// </summary>
        public DateTime? oper_date
        {
            get
            {
                return oper_Date;
            }
            set
            {
                oper_Date = value;
            }
        }
        public string trans_no
        {
            get
            {
                return trans_No;
            }
            set
            {
                trans_No = value;
            }
        }
        /// <summary>
        /// Holds the code_name of the t_bd_base_code row of type SW that matches the supplier's
        /// sale_way, or null when the supplier or code row is missing.
        /// </summary>
        public string supcust_sale_way
        {
            get
            {
                return supcust_Sale_Way;
            }
            set
            {
                supcust_Sale_Way = value;
            }
        }
        public decimal? purchase_spec
        {
            get
            {
                return purchase_Spec;
            }
            set
            {
                purchase_Spec = value;
            }
        }
        /// <summary>
        /// Filled from dbo.fn_get_item_tax, which is called with the item, the branch and both
        /// stored tax values, rather than straight from the item's purchase_tax column.
        /// </summary>
        public decimal? purchase_tax
        {
            get
            {
                return purchase_Tax;
            }
            set
            {
                purchase_Tax = value;
            }
        }
        public string unit_no
        {
            get
            {
                return unit_No;
            }
            set
            {
                unit_No = value;
            }
        }
        public string item_size
        {
            get
            {
                return item_Size;
            }
            set
            {
                item_Size = value;
            }
        }
        public string product_area
        {
            get
            {
                return product_Area;
            }
            set
            {
                product_Area = value;
            }
        }
    }
}
