using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row of the per-store report. Property names must match the SQL column aliases exactly so
    /// the values are mapped. Count columns that are not nullable rely on the ISNULL defaults in
    /// the SQL. A null would not fit these fields.
    /// </summary>
    public class RptVipNewCustomerRecruitmentAnalysisBranchDTO :BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 新招募数量
        /// </summary>
        public int new_vip_num { get; set; }
        /// <summary>
        /// 新招募绑定数量
        /// </summary>
        public int new_vip_bind_num { get; set; }
        /// <summary>
        /// 一购人数
        /// </summary>
        public int onesale_num { get; set; }
        /// <summary>
        /// 一购率
        /// </summary>
        public Nullable<decimal> onesale_rate { get; set; }
        /// <summary>
        /// 一购金额
        /// </summary>
        public Nullable<decimal> onesale_amt { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public Nullable<decimal> onesale_saleamt { get; set; }
        /// <summary>
        /// 消费次数
        /// </summary>
        public int onesale_salenum { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public Nullable<decimal> onesale_retamt { get; set; }
        /// <summary>
        /// 退货次数
        /// </summary>
        public int onesale_retnum { get; set; }
        /// <summary>
        /// 客单价
        /// </summary>
        public Nullable<decimal> cust_price { get; set; }
        /// <summary>
        /// 客均价
        /// </summary>
        public Nullable<decimal> cust_avg_price { get; set; }
    }
}
