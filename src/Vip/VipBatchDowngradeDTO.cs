using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row of the bulk card-type report. now_acc_num is earned minus spent points and
    /// consum_amt is spending; the query returns 0 for these rather than null.
    /// </summary>
    public class VipBatchDowngradeDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 归属门店
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 卡种名称 
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡面号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? consum_amt { get; set; }

        /// <summary>
        /// 会员积分
        /// </summary>
        public decimal? now_acc_num { get; set; }

    }
}
