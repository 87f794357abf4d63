using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品销售分析(分门店) 报表
    /// </summary>
    public class RptSaleAnalysisItemDTO : BaseReportDTO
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
        /// 门店售价
        /// </summary>
        public decimal? sale_branch_price { get; set; }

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
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 区域编码
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 区域名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        public string combine_sta { get; set; }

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
    }
}
