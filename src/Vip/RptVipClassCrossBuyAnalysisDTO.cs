/*
 * Holds one output row of the class cross-buy report: a branch and class, a top_main_num value,
 * and five parallel sets keyed by the digit 1 to 5 in their names. Each set has a decimal, a
 * percent, a class code and a class name. All numeric members are non-nullable decimals.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipClassCrossBuyAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// Names match the columns that GetSqlString in RptVipClassCrossBuyAnalysisAppService
        /// selects, so renaming one means changing that select too.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal top_main_num { get; set; }
        public decimal top_1 { get; set; }
        public decimal top_2 { get; set; }
        public decimal top_3 { get; set; }
        public decimal top_4 { get; set; }
        public decimal top_5 { get; set; }
        public decimal top1_percent { get; set; }
        public decimal top2_percent { get; set; }
        public decimal top3_percent { get; set; }
        public decimal top4_percent { get; set; }
        public decimal top5_percent { get; set; }
        public string top1_item_clsno { get; set; }
        public string top2_item_clsno { get; set; }
        public string top3_item_clsno { get; set; }
        public string top4_item_clsno { get; set; }
        public string top5_item_clsno { get; set; }
        public string top1_item_clsname { get; set; }
        public string top2_item_clsname { get; set; }
        public string top3_item_clsname { get; set; }
        public string top4_item_clsname { get; set; }
        public string top5_item_clsname { get; set; }
    }
}
