using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 门店消费查询统计数据(货位统计,门店统计，柜组统计共用门店消费统计)
    /// </summary>
    public class RptVipPolicySupportInShopAmtDTO : BaseReportDTO
    {
        /// <summary>
        /// 柜组名称
        /// </summary>
        public string intent { get; set; }
        /// <summary>
        /// 货位名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 货位编号
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qnty { get; set; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string main_supcust { get; set; }
    }
}
