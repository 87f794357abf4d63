/*
 * One row of the stored-value detail listing. oper_type holds the label text, and sub_amt holds
 * the deposit, spend or gift amount.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveAndPayDetailDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string vip_name { get; set; }

        public string oper_type { get; set; }

        public string flow_no { get; set; }
        
        public decimal? sub_amt { get; set; }

    }
}
