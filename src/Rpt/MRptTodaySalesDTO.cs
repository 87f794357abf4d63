/*
 * Carries one branch row of the daily sales report; sum_amt and other_amt are computed here rather
 * than read from the query.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    [Table("MRptTodaySalesDTO")]
    public class MRptTodaySalesDTO : BasePhoneReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// Nulls count as zero, so sum_amt is never null: sale_amt 500 with other_amt 120 gives
        /// 620.
        /// </summary>
        public decimal? sum_amt { get { return (sale_amt ?? 0) + (other_amt ?? 0); } }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }

        public decimal? czcz_amt { get; set; }

        public decimal? xmcz_amt { get; set; }

        public decimal? jc_amt { get; set; }

        public decimal? qb_amt { get; set; }
        /// <summary>
        /// Adds czcz_amt, xmcz_amt, jc_amt and qb_amt, treating nulls as 0: 100, null, 20 and 0
        /// give 120.
        /// </summary>
        public decimal? other_amt { get { return (czcz_amt??0)+(xmcz_amt??0)+(jc_amt??0)+(qb_amt??0); } }
        public decimal? sale_sumamt { get; set; }
    }

}
