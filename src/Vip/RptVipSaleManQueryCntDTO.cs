/*
 * One row of the per-salesman daily count: salesman id and name, the day as a yyyy-mm-dd string,
 * and the count.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleManQueryCntDTO : BaseReportDTO
    {

        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string oper_date { get; set; }
        public int? vip_cnt { get; set; }
    }
}
