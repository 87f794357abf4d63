using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Result row for per-branch top-up totals. tot_num is a string so a row can carry a count or a
    /// text label for services without a count limit.
    /// </summary>
    public class RptJCQueryBranchRechargeSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 归属网点
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 归属网店
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 计次服务编号
        /// </summary>
        public string server_id { get; set; }
        
        /// <summary>
        /// 服务名称
        /// </summary>
        public string server_name { get; set; }

        /// <summary>
        /// 次数
        /// </summary>
        public string tot_num { get; set; }

        /// <summary>
        /// 储值金额
        /// </summary>
        public decimal? tot_money { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal? real_money { get; set; }

        /// <summary>
        /// 类型编码
        /// </summary>
        public string server_type_code { get; set; }

    }
}
