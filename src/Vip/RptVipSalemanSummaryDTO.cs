/*
 * A per-salesperson summary row holding branch number and name, employee number and a baby-sex
 * value, all as strings.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSalemanSummaryDTO : BaseReportDTO
    {
        //门店编号
        public string branch_no{ get; set; }

        //门店名称
        public string branch_name { get; set; }

        //员工编号
        public string sale_id { get; set; }

        //宝宝性别
        public string baby_sex { get; set; }
    }
}
