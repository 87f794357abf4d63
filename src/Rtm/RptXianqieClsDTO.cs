/*
 * Holds one result row of RptXianqieClsAppService: a class code and name with summed old and new
 * weights.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 旧秤添秤重对比类DTO
    /// </summary>
    public class RptXianqieClsDTO : BaseReportDTO
    {
        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public decimal? old_weight { get; set; }

        public decimal? new_weight { get; set; }

        /// <summary>
        /// Ratio of new over old; 0 when both are zero.
        /// </summary>
        public decimal? zh_rate { get; set; }

    }
}
