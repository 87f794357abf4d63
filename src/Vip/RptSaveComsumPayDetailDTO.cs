using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip {

    /// <summary>
    /// 消费付款日志 报表DTO
    /// </summary>
    public class RptSaveComsumPayDetailDTO : BaseReportDTO {
        /// <summary>
        /// 分公司
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 发生流水
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public Nullable<decimal> cons_amt { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> oper_date { get; set; }
        /// <summary>
        /// 卡种名称
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// Holds oper_des, which is either the consumption text or the refund text; cons_amt is
        /// negated for refunds.
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// Despite the name, this holds the name of the branch that issued the card, taken from the
        /// first four characters of the card's branch_no, not the branch number.
        /// </summary>
        public string fakabranch_no { get; set; }

        /// <summary>
        /// 余额
        /// </summary>
        public Nullable<decimal> remain_amt { get; set; }
    }
}
