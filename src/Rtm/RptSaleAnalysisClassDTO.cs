using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 类别销售分析 报表（大类、中类、小类）
    /// </summary>
    public class RptSaleAnalysisClassDTO : BaseReportDTO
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
        /// 类别编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }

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
        /// 金额小计
        /// </summary>
        public decimal? sum_amt { get; set; }

        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }

        /// <summary>
        /// 销售占比
        /// </summary>
        public decimal? amt_rate { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }
    }
}
