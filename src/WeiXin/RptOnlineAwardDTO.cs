/*
 * Holds one award-claim record as plain properties with no logic. Every field is text except
 * is_expiry, so expiry_date and create_date are kept as strings and are not parsed here.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// 奖品领取记录DTO
    /// </summary>
    public class RptOnlineAwardDTO
    {
        public string shopid { get; set; }
        public string awardinfoid { get; set; }
        public string awardbatchid { get; set; }
        public string orderno { get; set; }
        public string openid { get; set; }
        public string win_award_type { get; set; }
        public string win_award_name { get; set; }
        public string win_award_prize { get; set; }
        public string win_prize_detail { get; set; }
        public string user_name { get; set; }
        public string user_mobile { get; set; }
        public string lucky_number { get; set; }

        /// <summary>
        /// The only typed field, so its source value must be a boolean.
        /// </summary>
        public bool is_expiry { get; set; }
        public string expiry_date { get; set; }
        public string create_date { get; set; }

        /// <summary>
        /// These last five fields form a separate group of handling and contact details, all kept
        /// as free text.
        /// </summary>
        public string dealtype { get; set; }
        public string phone { get; set; }
        public string name { get; set; }
        public string branchno { get; set; }
        public string address { get; set; }
    }
}
