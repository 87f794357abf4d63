using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    ///分类目标达成情况
    /// </summary>
    public class RptCLSTargetCLSYearDTO : BaseReportDTO
    {
        /// <summary>
        /// 年份
        /// </summary>
        public string year_month { get; set; }

        /// <summary>
        /// 分类编号
        /// </summary>
        public string code_id { get; set; }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string codeName { get; set; }

        /// <summary>
        /// 目标额
        /// </summary>
        public decimal? targetamt { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? yearamt { get; set; }

        /// <summary>
        /// 目标销售额达成率
        /// </summary>
        public string yearper { get; set; }

        /// <summary>
        /// 利润目标额
        /// </summary>
        public decimal? targetprofit_amt { get; set; }

        /// <summary>
        /// 实现利润额
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 目标实现利润达成率
        /// </summary>
        public string profit_amtper { get; set; }
    }
}
