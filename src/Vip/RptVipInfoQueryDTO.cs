/*
 * A report row per member card. It carries the card and its type, the member's person and contact
 * fields, the membership and stored-value periods, points and amounts, operators and modifiers,
 * three special dates, ten annex properties, the salesman, referrer, tag name and plus status.
 * Most values are nullable, so a column the query leaves empty stays null.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipInfoQueryDTO : BaseReportDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public int? consum_count { get; set; }
        public string vip_name { get; set; }
        public string vip_zjm { get; set; }
        public string vip_sex { get; set; }
        public string vip_add { get; set; }
        public string vip_tel { get; set; }
        public string vip_email { get; set; }
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// birthday is a string here, while baby_birthday below is a DateTime?. A date comparison
        /// on birthday needs parsing first.
        /// </summary>
        public string birthday { get; set; }
        public string mobile { get; set; }
        public DateTime? vip_start_date { get; set; }
        public DateTime? vip_end_date { get; set; }
        public string branch_name { get; set; }
        public DateTime? sav_start_date { get; set; }
        public DateTime? sav_end_date { get; set; }
        public string oper_id { get; set; }
        public string oper_id_name { get; set; }
        public decimal? use_num { get; set; }
        public string card_type { get; set; }
        public string card_typeno { get; set; }
        public decimal? now_acc_num { get; set; }
        public decimal? acc_num { get; set; }
        public decimal? dec_num { get; set; }
        public decimal? save_amt { get; set; }
        /// <summary>
        /// residual_amt1 is a string, unlike the decimal amounts around it, so it cannot be summed
        /// or formatted as a number without parsing. residual_amt1_old is a string in the same way.
        /// </summary>
        public string residual_amt1 { get; set; }
        public decimal? consum_amt { get; set; }
        public string branch_no { get; set; }
        public string source_card_id { get; set; }
        public string CARDSTATUS { get; set; }
        public DateTime? vip_spec_date1 { get; set; }
        public DateTime? vip_spec_date2 { get; set; }
        public DateTime? vip_spec_date3 { get; set; }
        public string father_card { get; set; }
        public string openid { get; set; }
        /// <summary>
        /// There are ten free string slots, annex_property1 to annex_property10, each separate and
        /// unnumbered beyond that.
        /// </summary>
        public string annex_property1 { get; set; }
        public string annex_property2 { get; set; }
        public string annex_property3 { get; set; }
        public string annex_property4 { get; set; }
        public string annex_property5 { get; set; }
        public string annex_property6 { get; set; }
        public string annex_property7 { get; set; }
        public string annex_property8 { get; set; }
        public string annex_property9 { get; set; }
        public string annex_property10 { get; set; }
        public string sale_man { get; set; }
        public decimal? vip_creditamt { get; set; }
        /// <summary>
        /// isWXVip is a string, not a bool, so the value is compared as text.
        /// </summary>
        public string isWXVip { get; set; }
        public string modify_oper { get; set; }
        public string modify_oper_name { get; set; }
        public DateTime? modify_date { get; set; }
        public DateTime? baby_birthday { get; set; }
        public string referrer_id { get; set; }
        public string tag_name { get; set; }
        /// <summary>
        /// t_acc_num, t_dec_num and t_remain_amt stand beside acc_num and dec_num as separate
        /// nullable decimals.
        /// </summary>
        public decimal? t_acc_num { get; set; }
        public decimal? t_dec_num { get; set; }
        public decimal? t_remain_amt { get; set; }
        public string plus_status { get; set; }
        public string residual_amt1_old { get; set; }
    }
}
