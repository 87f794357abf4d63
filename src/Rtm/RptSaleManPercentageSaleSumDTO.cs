using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One report row: a salesperson together with their commission totals. The amounts are
    /// nullable, but the query wraps every amount in ISNULL so each one comes back as 0 rather than
    /// null.
    /// </summary>
    public class RptSaleManPercentageSaleSumDTO: BaseReportDTO
    {
        /// <summary>
        /// 业务员编号
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 业务员名称
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        public Nullable<decimal> cls_dpfm_amt { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public Nullable<decimal> brand_dpfm_amt { get; set; }
        /// <summary>
        /// 商品
        /// </summary>
        public Nullable<decimal> item_dpfm_amt { get; set; }
        /// <summary>
        /// 综合
        /// </summary>
        public Nullable<decimal> zongh_dpfm_amt { get; set; }
        /// <summary>
        /// 合计
        /// </summary>
        public Nullable<decimal> sum_dpfm_amt { get; set; }
    }
}
