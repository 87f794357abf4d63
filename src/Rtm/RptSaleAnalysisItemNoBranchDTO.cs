using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品销售分析表(不分门店) 报表
    /// </summary>
    public class RptSaleAnalysisItemNoBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? price { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty { get; set; }

        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_amt { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? giv_qty { get; set; }

        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? giv_amt { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? pre_amt { get; set; }

        /// <summary>
        /// 数量小计
        /// </summary>
        public decimal? sum_qty { get; set; }

        /// <summary>
        /// 大单位数量
        /// </summary>
        public decimal? large_qty { get; set; }

        /// <summary>
        /// 金额小计
        /// </summary>
        public decimal? sum_amt { get; set; }

        /// <summary>
        /// 自编码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品简称
        /// </summary>
        public string item_subname { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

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
        /// 经营状态
        /// </summary>
        public string sale_flag { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        public string combine_sta { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }

        /// <summary>
        /// 税率
        /// </summary>
        public decimal? sale_tax { get; set; }

        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_supcust { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 商品售价
        /// </summary>
        public decimal? item_sale_price { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock { get; set; }

        /// <summary>
        /// 库存金额
        /// </summary>
        public decimal? stock_amount { get; set; }
    }
}
