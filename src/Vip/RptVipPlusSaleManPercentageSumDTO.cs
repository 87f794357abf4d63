namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Row of the salesperson commission summary, one per store and salesperson. Both amounts are
    /// nullable, so a row may carry no value.
    /// </summary>
    public class RptVipPlusSaleManPercentageSumDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 销售员编号
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// 销售员
        /// </summary>
        public string sale_name { get; set; }
       
        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? sale_money { get; set; }

        public decimal? dpfm_amt { get; set; }
    }
}
