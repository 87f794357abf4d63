/*
 * Two VIP report row shapes, one grouped by marriage status with counts, sales and profit, the
 * other by sex and item brand with quantity and money; both extend BaseReportDTO.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPolicySupportMarriageStatusProfitDTO : BaseReportDTO
    {
        public string marriage_status { get; set; }

        public int num { get; set; }

        public int count { get; set; }

        /// <summary>
        /// Nullable, so a row can hold no figure instead of zero.
        /// </summary>
        public decimal? sale_money { get; set; }

        public decimal? prof_amt { get; set; }
    }

    public class RptVipPolicySupportSexAmtDTO : BaseReportDTO
    {
        public string sex { get; set; }

        public string item_brandname { get; set; }

        public string unit_no { get; set; }

        public decimal? sale_qnty { get; set; }

        public decimal? sale_money { get; set; }

        public string main_supcust { get; set; }
    }
}
