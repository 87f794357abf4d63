/*
 * Holds one row of a per-item sales report, adding item code, name, size, unit and sales figures
 * to the inherited report fields.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员政策支持情况(职业类型)-销售额
    /// </summary>
    public class RptVipPolicySupportDutyAmtDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        /// <summary>
        /// Amount and quantity are nullable, so a row can hold no value instead of zero.
        /// </summary>
        public decimal? sale_money { get; set; }
        public decimal? sale_qty { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
    }
}
