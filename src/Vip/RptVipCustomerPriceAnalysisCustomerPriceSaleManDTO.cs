using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// A row per assistant. num_freq is that assistant's average spend per purchase. The g/d counts
    /// split members at or above versus below that average, and the branch fields repeat this for
    /// the branch-restricted calculation.
    /// </summary>
    public class RptVipCustomerPriceAnalysisCustomerPriceSaleManDTO : BaseReportDTO
    {
        /// <summary>
        /// 导购编号
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 导购名称
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 本档消费频度
        /// </summary>
        public decimal? num_freq { get; set; }
        /// <summary>
        /// &gt;=号的客户数
        /// </summary>
        public int num_card_g { get; set; }
        /// <summary>
        /// &lt;号的客户数
        /// </summary>
        public int num_card_d { get; set; }
         /// <summary>
        /// 门店消费频度
        /// </summary>
        public decimal? num_branch_freq { get; set; }
        /// <summary>
        /// &gt;=号的客户数
        /// </summary>
        public int num_branch_g { get; set; }
        /// <summary>
        /// &lt;号的客户数
        /// </summary>
        public int num_branch_d { get; set; }
    }
}
