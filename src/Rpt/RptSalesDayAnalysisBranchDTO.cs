/*
 * Carries one report row as plain settable properties with no logic of its own: two code/name
 * string pairs, then three parallel series of nullable decimals, each numbered 1 to 31. Code
 * elsewhere fills and reads every value. The class neither validates nor computes anything, so
 * callers must handle totals and keep the series consistent. Each instance also carries whatever
 * members BaseReportDTO declares.
 */
using System;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    #region RptSalesDayAnalysisBranchDTO

    /// <summary>
    /// Every numeric member is Nullable&lt;decimal&gt;, so an unset value stays null rather than
    /// becoming zero. With C# lifted operators, adding null to a number gives null: with amt_1 = 5
    /// and amt_2 = null, amt_1 + amt_2 is null. Summing across positions therefore needs
    /// GetValueOrDefault() or ?? 0 on each term first.
    /// </summary>
    public class RptSalesDayAnalysisBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// branch_clsno and branch_clsname form one code/name pair. Nothing here keeps them in
        /// step, so either may be null or disagree with the other.
        /// </summary>
        public string branch_clsno { get; set; }

        public string branch_clsname { get; set; }

        /// <summary>
        /// group_no and group_name are a second code/name pair with the same lack of checks. With
        /// the branch pair, they are the only string members of this class.
        /// </summary>
        public string group_no { get; set; }

        public string group_name { get ; set ; }

        /// <summary>
        /// amt_1 through amt_31 are 31 separate properties rather than a collection. Reading them
        /// by position means naming each one or building the name from its suffix; for example,
        /// suffix 7 selects amt_7.
        /// </summary>
        public Nullable<decimal> amt_1 { get; set; }

        public Nullable<decimal> amt_2 { get; set; }

        public Nullable<decimal> amt_3 { get; set; }

        public Nullable<decimal> amt_4 { get; set; }

        public Nullable<decimal> amt_5 { get; set; }

        public Nullable<decimal> amt_6 { get; set; }

        public Nullable<decimal> amt_7 { get; set; }

        public Nullable<decimal> amt_8 { get; set; }

        public Nullable<decimal> amt_9 { get; set; }

        public Nullable<decimal> amt_10 { get; set; }

        public Nullable<decimal> amt_11 { get; set; }

        public Nullable<decimal> amt_12 { get; set; }

        public Nullable<decimal> amt_13 { get; set; }

        public Nullable<decimal> amt_14 { get; set; }

        public Nullable<decimal> amt_15 { get; set; }

        public Nullable<decimal> amt_16 { get; set; }

        public Nullable<decimal> amt_17 { get; set; }

        public Nullable<decimal> amt_18 { get; set; }

        public Nullable<decimal> amt_19 { get; set; }

        public Nullable<decimal> amt_20 { get; set; }

        public Nullable<decimal> amt_21 { get; set; }

        public Nullable<decimal> amt_22 { get; set; }

        public Nullable<decimal> amt_23 { get; set; }

        public Nullable<decimal> amt_24 { get; set; }

        public Nullable<decimal> amt_25 { get; set; }

        public Nullable<decimal> amt_26 { get; set; }

        public Nullable<decimal> amt_27 { get; set; }

        public Nullable<decimal> amt_28 { get; set; }

        public Nullable<decimal> amt_29 { get; set; }

        public Nullable<decimal> amt_30 { get; set; }

        public Nullable<decimal> amt_31 { get; set; }

        /// <summary>
        /// prof_1 through prof_31 mirror the amt series position for position. The class does not
        /// derive them from amt or qty, so a prof value can be set while the matching amt is null.
        /// </summary>
        public Nullable<decimal> prof_1 { get; set; }

        public Nullable<decimal> prof_2 { get; set; }

        public Nullable<decimal> prof_3 { get; set; }

        public Nullable<decimal> prof_4 { get; set; }

        public Nullable<decimal> prof_5 { get; set; }

        public Nullable<decimal> prof_6 { get; set; }

        public Nullable<decimal> prof_7 { get; set; }

        public Nullable<decimal> prof_8 { get; set; }

        public Nullable<decimal> prof_9 { get; set; }

        public Nullable<decimal> prof_10 { get; set; }

        public Nullable<decimal> prof_11 { get; set; }

        public Nullable<decimal> prof_12 { get; set; }

        public Nullable<decimal> prof_13 { get; set; }

        public Nullable<decimal> prof_14 { get; set; }

        public Nullable<decimal> prof_15 { get; set; }

        public Nullable<decimal> prof_16 { get; set; }

        public Nullable<decimal> prof_17 { get; set; }

        public Nullable<decimal> prof_18 { get; set; }

        public Nullable<decimal> prof_19 { get; set; }

        public Nullable<decimal> prof_20 { get; set; }

        public Nullable<decimal> prof_21 { get; set; }

        public Nullable<decimal> prof_22 { get; set; }

        public Nullable<decimal> prof_23 { get; set; }

        public Nullable<decimal> prof_24 { get; set; }

        public Nullable<decimal> prof_25 { get; set; }

        public Nullable<decimal> prof_26 { get; set; }

        public Nullable<decimal> prof_27 { get; set; }

        public Nullable<decimal> prof_28 { get; set; }

        public Nullable<decimal> prof_29 { get; set; }

        public Nullable<decimal> prof_30 { get; set; }

        public Nullable<decimal> prof_31 { get; set; }

        /// <summary>
        /// qty_1 through qty_31 complete the third parallel series, again numbered from 1 with no
        /// position 0.
        /// </summary>
        public Nullable<decimal> qty_1 { get; set; }

        public Nullable<decimal> qty_2 { get; set; }

        public Nullable<decimal> qty_3 { get; set; }

        public Nullable<decimal> qty_4 { get; set; }

        public Nullable<decimal> qty_5 { get; set; }

        public Nullable<decimal> qty_6 { get; set; }

        public Nullable<decimal> qty_7 { get; set; }

        public Nullable<decimal> qty_8 { get; set; }

        public Nullable<decimal> qty_9 { get; set; }

        public Nullable<decimal> qty_10 { get; set; }

        public Nullable<decimal> qty_11 { get; set; }

        public Nullable<decimal> qty_12 { get; set; }

        public Nullable<decimal> qty_13 { get; set; }

        public Nullable<decimal> qty_14 { get; set; }

        public Nullable<decimal> qty_15 { get; set; }

        public Nullable<decimal> qty_16 { get; set; }

        public Nullable<decimal> qty_17 { get; set; }

        public Nullable<decimal> qty_18 { get; set; }

        public Nullable<decimal> qty_19 { get; set; }

        public Nullable<decimal> qty_20 { get; set; }

        public Nullable<decimal> qty_21 { get; set; }

        public Nullable<decimal> qty_22 { get; set; }

        public Nullable<decimal> qty_23 { get; set; }

        public Nullable<decimal> qty_24 { get; set; }

        public Nullable<decimal> qty_25 { get; set; }

        public Nullable<decimal> qty_26 { get; set; }

        public Nullable<decimal> qty_27 { get; set; }

        public Nullable<decimal> qty_28 { get; set; }

        public Nullable<decimal> qty_29 { get; set; }

        public Nullable<decimal> qty_30 { get; set; }

        /// <summary>
        /// qty_31 is the last position of each series. A loop over positions 1 to 31 inclusive
        /// reaches every numbered member, and there is no property for a position 32.
        /// </summary>
        public Nullable<decimal> qty_31 { get; set; }
    }
    #endregion
}
