using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 销售订货清单
    /// </summary>
    public class MRptGoodSalesOrderDTO : BasePhoneReportDTO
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
        /// 销售量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? profit_amt { get; set; }
    }
}
