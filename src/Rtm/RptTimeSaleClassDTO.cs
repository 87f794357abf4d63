using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 按时段/柜组/小类统计DTO
    /// </summary>
    public class RptTimeSaleClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 类别
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        public string ahour { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// 客流占比
        /// </summary>
        public decimal? kl_rate { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 金额占比
        /// </summary>
        public decimal? saleamt_rate{ get; set; }
        /// <summary>
        /// 客单金额
        /// </summary>
        public decimal? kd_amt{ get; set; }
        /// <summary>
        /// 客流
        /// </summary>
        public int passenger_num { get; set; }
        /// <summary>
        /// 转化率
        /// </summary>
        public decimal? conversion { get; set; }
    }
}
