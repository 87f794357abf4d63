/*
 * One row of the per-branch stored-value summary; trade_type holds the label produced by the
 * query's CASE, not the raw code.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveAndPayDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string trade_type { get; set; }

        public decimal? save_amt { get; set; }

        public decimal? pay_amt { get; set; }


        public decimal? gif_amt { get; set; }

        public decimal? sub_amt { get; set; }

    }
}
