/*
 * Holds one row of a time-slot sales report: a count, amounts and ratios for a single hour slot,
 * added to the fields inherited from BaseReportDTO.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptTimeSaleDTO : BaseReportDTO
    {
        /// <summary>
        /// 小时段
        /// </summary>
        public string ahour { get; set; }

        /// <summary>
        /// 销售笔数
        /// </summary>
        public int count { get; set; }

        /// <summary>
        /// Nullable, so a row can carry no value here instead of zero.
        /// </summary>
        public decimal? kl_rate { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 金额占比
        /// </summary>
        public decimal? saleamt_rate { get; set; }

        /// <summary>
        /// 客单价
        /// </summary>      
        public decimal? kd_amt { get; set; }

        /// <summary>
        /// Non-nullable like count, so an unset value reads as zero.
        /// </summary>
        public int passenger_num { get; set; }

        public decimal? conversion { get; set; }
    }
}
