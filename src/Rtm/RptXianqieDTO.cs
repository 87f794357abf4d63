/*
 * Holds one result row of RptXianqieAppService: an item code and name with summed old and new
 * weights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 旧秤添秤重对比DTO
    /// </summary>
    public class RptXianqieDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        public string item_name { get; set; }

        public decimal? old_weight { get; set; }

        public decimal? new_weight { get; set; }

        /// <summary>
        /// Ratio of new over old; null when both are zero.
        /// </summary>
        public decimal? zh_rate { get; set; }
    }
}
