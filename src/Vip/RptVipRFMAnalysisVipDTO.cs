/*
 * Holds one member row of a report on top of BaseReportDTO: card, name, mobile, sex and type, plus
 * r_flag, f_flag and m_flag, all kept as strings.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipRFMAnalysisVipDTO : BaseReportDTO
    {

        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string mobile { get; set; }
        public string vip_sex { get; set; }
        public string r_flag { get; set; }
        public string f_flag { get; set; }
        public string m_flag { get; set; }
        public string vip_type { get; set; }
    }
}
