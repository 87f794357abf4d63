using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    ///销售毛利分析-按商品分类
    /// </summary>
    public class RptDayProfitAnalysisClassDTO : BaseReportDTO,IKBDTO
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
        /// 商品类型编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品类型名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// Store area code taken from t_bd_branch_info.
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// The area name is the first matching row in t_bd_branch_area.
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// Label for the supplier's sale_way: 'A' or null gives 购销, 'C' 联营, 'B' 代销, and any other
        /// value 扣率代销.
        /// </summary>
        public string item_sup_flag { get; set; }
        /// <summary>
        /// 总数量
        /// </summary>
        public decimal? so_qty { get; set; }

        /// <summary>
        /// 总金额 
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 平均成本金额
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
