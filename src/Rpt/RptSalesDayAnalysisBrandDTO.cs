/*
 * Holds one row of a report: a group identified by number and name, plus three parallel sets of 31
 * nullable decimal figures named amt, prof and qty, each numbered 1 to 31. The class has no logic
 * of its own and only carries values, alongside whatever BaseReportDTO contributes.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Derives from BaseReportDTO, so any members declared there also travel with each row.
    /// </summary>
    public class RptSalesDayAnalysisBrandDTO:BaseReportDTO
    {
        /// <summary>
        /// group_no and group_name are plain strings with no checks, so either may be null or
        /// empty. Nothing here links the two or requires the number to be unique across rows.
        /// </summary>
        public string group_no { get; set; }

        public string group_name { get; set; }

        /// <summary>
        /// amt_1 through amt_31 use decimal? so a missing figure stays null instead of becoming
        /// zero. C# lifted arithmetic carries that null forward: with amt_1 = 5 and amt_2 = null,
        /// amt_1 + amt_2 is null, so totals across slots need a null check or GetValueOrDefault.
        /// </summary>
        public decimal? amt_1 { get; set; }

        public decimal? amt_2 { get; set; }

        public decimal? amt_3 { get; set; }

        public decimal? amt_4 { get; set; }

        public decimal? amt_5 { get; set; }

        public decimal? amt_6 { get; set; }

        public decimal? amt_7 { get; set; }

        public decimal? amt_8 { get; set; }

        public decimal? amt_9 { get; set; }

        public decimal? amt_10 { get; set; }

        public decimal? amt_11 { get; set; }

        public decimal? amt_12 { get; set; }

        public decimal? amt_13 { get; set; }

        public decimal? amt_14 { get; set; }

        public decimal? amt_15 { get; set; }

        public decimal? amt_16 { get; set; }

        public decimal? amt_17 { get; set; }

        public decimal? amt_18 { get; set; }

        public decimal? amt_19 { get; set; }

        public decimal? amt_20 { get; set; }

        public decimal? amt_21 { get; set; }

        public decimal? amt_22 { get; set; }

        public decimal? amt_23 { get; set; }

        public decimal? amt_24 { get; set; }

        public decimal? amt_25 { get; set; }

        public decimal? amt_26 { get; set; }

        public decimal? amt_27 { get; set; }

        public decimal? amt_28 { get; set; }

        public decimal? amt_29 { get; set; }

        public decimal? amt_30 { get; set; }

        public decimal? amt_31 { get; set; }

        /// <summary>
        /// prof_1 through prof_31 use the same numbering as the amt set, so prof_n sits beside
        /// amt_n and qty_n for the same n. Nothing here computes or checks one set from another.
        /// </summary>
        public decimal? prof_1 { get; set; }

        public decimal? prof_2 { get; set; }

        public decimal? prof_3 { get; set; }

        public decimal? prof_4 { get; set; }

        public decimal? prof_5 { get; set; }

        public decimal? prof_6 { get; set; }

        public decimal? prof_7 { get; set; }

        public decimal? prof_8 { get; set; }

        public decimal? prof_9 { get; set; }

        public decimal? prof_10 { get; set; }

        public decimal? prof_11 { get; set; }

        public decimal? prof_12 { get; set; }

        public decimal? prof_13 { get; set; }

        public decimal? prof_14 { get; set; }

        public decimal? prof_15 { get; set; }

        public decimal? prof_16 { get; set; }

        public decimal? prof_17 { get; set; }

        public decimal? prof_18 { get; set; }

        public decimal? prof_19 { get; set; }

        public decimal? prof_20 { get; set; }

        public decimal? prof_21 { get; set; }

        public decimal? prof_22 { get; set; }

        public decimal? prof_23 { get; set; }

        public decimal? prof_24 { get; set; }

        public decimal? prof_25 { get; set; }

        public decimal? prof_26 { get; set; }

        public decimal? prof_27 { get; set; }

        public decimal? prof_28 { get; set; }

        public decimal? prof_29 { get; set; }

        public decimal? prof_30 { get; set; }

        public decimal? prof_31 { get; set; }

        /// <summary>
        /// qty_1 through qty_31 are decimal? rather than int, so fractional quantities such as 2.5
        /// fit, and null again means no value.
        /// </summary>
        public decimal? qty_1 { get; set; }

        public decimal? qty_2 { get; set; }

        public decimal? qty_3 { get; set; }

        public decimal? qty_4 { get; set; }

        public decimal? qty_5 { get; set; }

        public decimal? qty_6 { get; set; }

        public decimal? qty_7 { get; set; }

        public decimal? qty_8 { get; set; }

        public decimal? qty_9 { get; set; }

        public decimal? qty_10 { get; set; }

        public decimal? qty_11 { get; set; }

        public decimal? qty_12 { get; set; }

        public decimal? qty_13 { get; set; }

        public decimal? qty_14 { get; set; }

        public decimal? qty_15 { get; set; }

        public decimal? qty_16 { get; set; }

        public decimal? qty_17 { get; set; }

        public decimal? qty_18 { get; set; }

        public decimal? qty_19 { get; set; }

        public decimal? qty_20 { get; set; }

        public decimal? qty_21 { get; set; }

        public decimal? qty_22 { get; set; }

        public decimal? qty_23 { get; set; }

        public decimal? qty_24 { get; set; }

        public decimal? qty_25 { get; set; }

        public decimal? qty_26 { get; set; }

        public decimal? qty_27 { get; set; }

        public decimal? qty_28 { get; set; }

        public decimal? qty_29 { get; set; }

        public decimal? qty_30 { get; set; }

        /// <summary>
        /// qty_31 ends the third set. No array or loop ties the sets together, so adding a slot
        /// means adding a matching amt, prof and qty member by hand.
        /// </summary>
        public decimal? qty_31 { get; set; }

    }
}
