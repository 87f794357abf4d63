using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    ///销售毛利分析-按品牌
    /// </summary>
    public class RptDayProfitAnalysisBrandDTO : BaseReportDTO,IKBDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// 分区
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 分区名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 购销联营代销
        /// </summary>
        public string item_sup_flag { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_percent { get; set; }

        /// <summary>
        /// 扣率销售额
        /// </summary>
        public decimal? kb_sale_amt { get; set; }
    }
}
