using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 转换商品毛利分析 数据传输 DTO
    /// </summary>
    public class RptProfitAnalysisConvertGoodsDTO : BaseReportDTO
    {

        /// <summary>
        /// 门店编号
        /// </summary>
        public String branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public String branch_name { get; set; }
        
             /// <summary>
        /// 组合商品编号
        /// </summary>
        public string comb_item_no { get; set; }
        /// <summary>
        /// 组合商品名称
        /// </summary>
        public string comb_item_name { get; set; }

        /// <summary>
        /// 组合商品平均成本
        /// </summary>
        public decimal? avg_cost { get; set; }

             /// <summary>
        /// 商品编码
        /// </summary>
        public String item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public String item_name { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public Decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public Decimal? sale_amt { get; set; }
        /// <summary>
        /// 销售成本
        /// </summary>
        public Decimal? sale_cost_amt { get; set; }
        /// <summary>
        /// 销售毛利
        /// </summary>
        public Decimal? sale_profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public Decimal? sale_profit_rate { get; set; }
        /// <summary>
        /// POS销售数量
        /// </summary>
        public Decimal? pos_qty { get; set; }
        /// <summary>
        /// POS销售金额
        /// </summary>
        public Decimal? pos_amt { get; set; }
        /// <summary>
        /// POS销售成本
        /// </summary>
        public Decimal? pos_cost_amt { get; set; }
        /// <summary>
        /// POS销售毛利
        /// </summary>
        public Decimal? pos_profit_amt { get; set; }
        /// <summary>
        /// POS毛利率
        /// </summary>
        public Decimal? pos_profit_rate { get; set; }
        /// <summary>
        /// 批发数量
        /// </summary>
        public Decimal? so_qty { get; set; }
        /// <summary>
        /// 批发金额
        /// </summary>
        public Decimal? so_amt { get; set; }
        /// <summary>
        /// 批发成本
        /// </summary>
        public Decimal? so_cost_amt { get; set; }
        /// <summary>
        /// 批发毛利
        /// </summary>
        public Decimal? so_profit_amt { get; set; }
        /// <summary>
        /// 批发毛利率
        /// </summary>
        public Decimal? so_profit_rate { get; set; }

        /// <summary>
        /// 主供应商编码 
        /// </summary>
        public String main_supcust { get; set; }

        /// <summary>
        /// 供应商名称 
        /// </summary>
        public String sup_name { get; set; }

        /// <summary>
        /// 占比
        /// </summary>
        public String proportion { get; set; }
    }
}
