using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Attributes;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员消费品牌排行报表DTO
    /// </summary>
    public partial class RptVipSaleRankBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// branch_name
        /// </summary>
        [DesCnAttribute("branch_name")]
        public string branch_name { get; set; }
    }
}
