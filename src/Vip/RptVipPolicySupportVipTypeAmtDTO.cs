using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row of the member-type sales report, grouped by member type, brand, unit and main
    /// supplier. An amount is null when every value summed into it is null.
    /// </summary>
    public class RptVipPolicySupportVipTypeAmtDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 会员类型
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public Nullable<decimal> sale_qnty { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public Nullable<decimal> sale_money { get; set; }
        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_supcust { get; set; }
    }
}
