/*
 * Carries store task figures as settable properties without behavior: task names with sale and
 * goal amounts, two trend series, highest and lowest achievers with rates, and a nested rate pair.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class DayData2DTO
    {
        public List<string> BranchTask { get; set; }//门店任务
        public List<decimal> BranchTaskSaleAmt { get; set; }//任务销售额
        public List<decimal> BranchTaskGoalAmt { get; set; }//目标销售额
        public List<decimal> BranchTaskTrend { get; set; } //任务曲线
        public List<decimal> BranchSaleTrend { get; set; } //销售曲线
        public List<string> BranchTaskTop { get; set; }//达成率最高店
        public List<decimal> BranchTaskTopRate { get; set; }//达成店 完成率
        public List<string> BranchTaskDown { get; set; }//达成率最底点
        public List<decimal> BranchTaskDownRate { get; set; }//达成店 完成率
        /// <summary>
        /// BCR stays null until assigned, so reading BCR.MonthRate on a fresh object throws a
        /// NullReferenceException.
        /// </summary>
        public BranchComplateRateDTO BCR { get; set; }
    }
}
