using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One report row: a card's net sales under one flow sale_man, so the same card can show once
    /// for each sale_man that sold to it.
    /// </summary>
    public class RptVipSaleSummaryBySaleManDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 卡类型名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 导购
        /// </summary>
        public string sale_name { get; set; }

        public string branch_name { get; set; }

        public string sale_id { get; set; }

        /// <summary>
        /// 导购工号
        /// </summary>
        public string sale_man { get; set; }
    }
}
