/*
 * Holds one branch's row: branch name and member-card count vip_nums; the query selects no
 * code_name or sale_man columns.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleManCreateVipAnalysisDTO : BasePhoneReportDTO
    {
   
        public string code_name { get; set; }

        public string branch_name { get; set; }

        public string sale_man { get; set; }

        public int? vip_nums { get; set; }
    }
}
