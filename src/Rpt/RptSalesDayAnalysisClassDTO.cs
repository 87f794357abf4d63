/*
 * Holds one report row for a single group: a group number and name, followed by three parallel
 * sets of nullable decimals, amt, prof and qty, each numbered 1 to 31. The class has no logic of
 * its own, so the code that fills it decides what each slot means, and slot n of one set is meant
 * to be read together with slot n of the other two.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Because it inherits from BaseReportDTO, a row can be passed wherever a BaseReportDTO is
    /// expected, but only the base members are visible through that reference.
    /// </summary>
    public class RptSalesDayAnalysisClassDTO : BaseReportDTO
    {
        /// <summary>
        /// The new modifier hides any inherited member of the same name. Code that holds the object
        /// as a BaseReportDTO reads the inherited member, not this one, so setting group_no here
        /// leaves the inherited value untouched.
        /// </summary>
        public new string group_no { get; set; }
		/// <summary>
		/// Hidden in the same way as group_no, so write and read group_name through this type so
		/// that both sides see the same value.
		/// </summary>
		public new string group_name { get; set; }
		/// <summary>
		/// Each slot is nullable, so a value that was never filled stays null rather than 0, and
		/// any total across slots has to treat null explicitly, for example with the ?? operator.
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
		/// Nothing here checks that prof_n agrees with amt_n and qty_n, or that unused slots are
		/// left null.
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
		/// Slot 31 is the highest in each set, so code that maps a larger number into this row has
		/// no property to write it to and must bound the number itself.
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
		public decimal? qty_31 { get; set; }
    }
}
