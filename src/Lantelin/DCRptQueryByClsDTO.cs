using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Per-class row of the stock-check summary. Properties bind by column name.
    /// </summary>
    public class DCRptQueryByClsDTO : BaseReportDTO
    {
        public string sheet_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }

        /// <summary>
        /// Book quantity, from the summed recheck_qty.
        /// </summary>
        public decimal? stock_qty { get; set; }

        public decimal? check_qty { get; set; }

        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// Counted minus book quantity.
        /// </summary>
        public decimal? balance_qty { get; set; }
        public decimal? pricemoney { get; set; }

    }
}
