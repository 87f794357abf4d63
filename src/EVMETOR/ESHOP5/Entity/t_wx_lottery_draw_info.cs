/*
 * Row keyed by a long id that code supplies, because the database does not generate it. The
 * award_id, fullmoney and num columns come in six numbered sets: the first has no suffix, then 2
 * to 6. In the first set num is a non-nullable decimal, while its later counterparts are nullable.
 * onlineoroffline and typeflag are non-nullable ints, so new rows write 0 unless they are set, and
 * a NULL in those columns cannot be loaded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_wx_lottery_draw_info
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long id { get; set; }
        public long? award_id { get; set; }
        public long? award_id2 { get; set; }
        public long? award_id3 { get; set; }
        public long? award_id4 { get; set; }
        public long? award_id5 { get; set; }
        public long? award_id6 { get; set; }
        public string award_name { get; set; }
        public DateTime? endtime { get; set; }
        public decimal? fullmoney { get; set; }
        public decimal? fullmoney2 { get; set; }
        public decimal? fullmoney3 { get; set; }
        public decimal? fullmoney4 { get; set; }
        public decimal? fullmoney5 { get; set; }
        public decimal? fullmoney6 { get; set; }
        public decimal num { get; set; }
        public decimal? num2 { get; set; }
        public decimal? num3 { get; set; }
        public decimal? num4 { get; set; }
        public decimal? num5 { get; set; }
        public decimal? num6 { get; set; }
        public int onlineoroffline { get; set; }
        public string shopid { get; set; }
        public DateTime? starttime { get; set; }
        public int typeflag { get; set; }
        public string useflag { get; set; }
    }
}
