using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row of the category summary, with property names matching the query's column aliases;
    /// the query has no branch_name column.
    /// </summary>
    public class RptVipSaleQueryClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 大类
        /// </summary>
        public String item_clsno { get; set; }
        /// <summary>
        /// 大类(非实际)
        /// </summary>
        public String item_clsname { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 店号
        /// </summary>
        public String branch_name { get; set; }
    }
}
