/*
 * Holds one row of a requisition report totalled by item, adding item descriptors, a requested
 * quantity and amount, stock and suggestion figures to the BaseReportDTO fields as plain settable
 * properties.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Requisitions totalled by item and branch.
    /// </summary>
    public class RptReplenishTraceSumDTO : BaseReportDTO
    {
        public string item_no { get; set; }

        public string item_name { get; set; }

        public string unit_no { get; set; }

        public string item_size { get; set; }

        public string item_subno { get; set; }

        public string item_clsname { get; set; }

        public string item_clsno { get; set; }

        /// <summary>
        /// The totals are nullable decimals, so a row where a figure is absent can carry null
        /// rather than zero.
        /// </summary>
        public decimal? real_qty { get; set; }

        public decimal? real_amt { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? stock_large_qty { get; set; }

        public decimal? suggest_qty { get; set; }

        public decimal? suggest_large_qty { get; set; }

        public decimal? large_qty { get; set; }

        public string pro_code1 { get; set; }

        public string pro_code2 { get; set; }

        public string pro_code3 { get; set; }

        public string pro_code4 { get; set; }

        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        /// <summary>
        /// main_supcust and sup_name are set independently; nothing in this class ties one to the
        /// other.
        /// </summary>
        public string main_supcust { get; set; }

        public string sup_name { get; set; }
    }
}
