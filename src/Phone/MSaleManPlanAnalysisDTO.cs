/*
 * Holds one row of the salesperson target report and derives the completion rate from the target
 * and achieved amounts.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 业务员计划统计
    /// </summary>
    [Table("MSaleManPlanAnalysisDTO")]
    public class MSaleManPlanAnalysisDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string code_id { get; set; }
        /// <summary>
        /// 业务员名
        /// </summary>
        public string codeName { get; set; }
        /// <summary>
        /// 计划目标
        /// </summary>
        public decimal? target_amt { get; set; }
        /// <summary>
        /// 完成金额
        /// </summary>
        public decimal? finish_amt { get; set; }
        /// <summary>
        /// 完成比率
        /// </summary>
        public string finish_rate
        {
            get
            {
                // A null or zero target, or a null or zero achieved amount, gives "0.00%".
                // Otherwise achieved*100/target is rounded to two places, so 1234.5 against 5000
                // gives "24.69%", and a negative achieved amount gives a negative rate.
                if (target_amt == null || target_amt == 0) return "0.00%";
                else if (finish_amt == null || finish_amt == 0) return "0.00%";
                else
                    return Math.Round(Convert.ToDecimal(((finish_amt * 100) / target_amt)), 2) + "%";
            }
        }
    }
}
