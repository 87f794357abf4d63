using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Property names are the column aliases of the supplier ranking query. avg_rate is a fraction,
    /// such as 0.2 for 20%. avg_profitamt already includes kb_sale_amt.
    /// </summary>
    public class RptSupplierSaleRankingSumDTO : BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 供应商销售方式名称
        /// </summary>
        public string sale_wayname { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 平均成本金额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? avg_profitamt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_rate { get; set; }
        /// <summary>
        /// 卡返金额
        /// </summary>
        public decimal? kb_sale_amt { get; set; }
    }
}
