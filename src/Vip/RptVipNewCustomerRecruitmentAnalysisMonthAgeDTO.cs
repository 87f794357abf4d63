using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row per salesperson in the month/age report, keyed by section_id; amounts are nullable
    /// decimals while counts are plain ints, so a missing count reads as 0.
    /// </summary>
    public class RptVipNewCustomerRecruitmentAnalysisMonthAgeDTO : BaseReportDTO
    {
        /// <summary>
        /// 业务员编号
        /// </summary>
        public string section_id { get; set; }

        /// <summary>
        /// 业务员姓名
        /// </summary>
        public string section_name { get; set; }

        /// <summary>
        /// 新增会员数
        /// </summary>
        public int new_vip_num { get; set; }

        /// <summary>
        /// 新增会员绑定数
        /// </summary>
        public int new_vip_bind_num { get; set; }

        /// <summary>
        /// 一购人数
        /// </summary>
        public int onesale_num { get; set; }

        /// <summary>
        /// 一购率
        /// </summary>
        public decimal? onesale_rate { get; set; }

        /// <summary>
        /// 一购金额
        /// </summary>
        public decimal? onesale_amt { get; set; }

        /// <summary>
        /// 一购消费金额
        /// </summary>
        public decimal? onesale_saleamt { get; set; }

        /// <summary>
        /// 一购消费次数
        /// </summary>
        public int onesale_salenum { get; set; }

        /// <summary>
        /// 一购退货金额
        /// </summary>
        public decimal? onesale_retamt { get; set; }

        /// <summary>
        /// 一购退货次数
        /// </summary>
        public int onesale_retnum { get; set; }

        /// <summary>
        /// 客单价
        /// </summary>
        public decimal? cust_price { get; set; }

        /// <summary>
        /// 客均价
        /// </summary>
        public decimal? cust_avg_price { get; set; }

        /// <summary>
        /// 分店数
        /// </summary>
        public int branch_num { get; set; }


    }
}
