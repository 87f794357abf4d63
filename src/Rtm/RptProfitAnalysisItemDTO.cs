using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品毛利分析 报表
    /// </summary>
    public class RptProfitAnalysisItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 区域编码
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 自编码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 经营方式
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supcust_name { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>
        /// 不含税成本金额
        /// </summary>
        public decimal? not_cost_amt { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 不含赠送销售数量
        /// </summary>
        public decimal? so_notsend_qty { get; set; }

        /// <summary>
        /// 不含赠送销售金额
        /// </summary>
        public decimal? so_notsend_amt { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt { get; set; }

        /// <summary>
        /// 平均售价
        /// </summary>
        public decimal? avg_sale_price { get; set; }

        /// <summary>
        /// 平均成本价
        /// </summary>
        public decimal? avg_cost_price { get; set; }

        /// <summary>
        /// 不含赠送毛利
        /// </summary>
        public decimal? avg_notsend_profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }

        /// <summary>
        /// 不含赠送毛利率
        /// </summary>
        public decimal? notsend_profit_rate { get; set; }

        /// <summary>
        /// 商品属性1
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 商品属性2
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 商品属性3
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 商品属性4
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 商品属性5
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 商品属性6
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal? source_price { get; set; }

        /// <summary>
        /// 原价金额
        /// </summary>
        public decimal? source_amt { get; set; }

        /// <summary>
        /// 库存金额
        /// </summary>
        public decimal? stock_amt { get; set; }

        /// <summary>
        /// 平均成本
        /// </summary>
        public decimal? avg_cost { get; set; }
    }
}
