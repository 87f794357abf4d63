using EVMETOR.ESHOP5.Application.Core;
using System;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// (会员储蓄使用明细表)
    /// </summary>
    public class RptDibsDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// flow_no
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// branch_name
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// pay_way
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// card_id
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// card_no
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// card_type
        /// </summary>
        public string card_type { get; set; }
        /// <summary>
        /// oper_date
        /// </summary>
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// oper_id
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 会员类型名称
        /// </summary>
        public string card_type_name { get; set; }
        /// <summary>
        /// pay_amount
        /// </summary>
        public decimal? pay_amount { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
