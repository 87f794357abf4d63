/*
 * Holds one report row made of four text values and three parallel groups of nullable decimals: 31
 * sales amount slots, 31 gross profit slots and 31 sales quantity slots, numbered 1 to 31. Each
 * public property passes straight through to a private field with the same name minus the
 * underscore, so a read returns exactly the last value written. Nothing is computed, rounded,
 * validated or kept consistent across the groups. Nothing in this class assigns a starting value,
 * so every string and every numeric slot is null until a setter runs.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The class adds only data members to BaseReportDTO: 4 strings and 93 nullable decimals. The
    /// slots are separate named members rather than an array or indexer, so any code that reaches a
    /// slot by its number has to map that number to the matching property name itself.
    /// </summary>
    public class RptSalesDayAnalysisItemDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        //分店代號
        private string branchNo;

        //分店名稱
        private string branchName;

        //商品編號
        private string itemNo;

        //商品名稱
        private string itemName;

        //銷售1
        private System.Nullable<decimal> amt1;

        //銷售2
        private System.Nullable<decimal> amt2;

        //銷售3
        private System.Nullable<decimal> amt3;

        //銷售4
        private System.Nullable<decimal> amt4;

        //銷售5
        private System.Nullable<decimal> amt5;

        //銷售6
        private System.Nullable<decimal> amt6;

        //銷售7
        private System.Nullable<decimal> amt7;

        //銷售8
        private System.Nullable<decimal> amt8;

        //銷售9
        private System.Nullable<decimal> amt9;

        //銷售10
        private System.Nullable<decimal> amt10;

        //銷售11
        private System.Nullable<decimal> amt11;

        //銷售12
        private System.Nullable<decimal> amt12;

        //銷售13
        private System.Nullable<decimal> amt13;

        //銷售14
        private System.Nullable<decimal> amt14;

        //銷售15
        private System.Nullable<decimal> amt15;

        //銷售16
        private System.Nullable<decimal> amt16;

        //銷售17
        private System.Nullable<decimal> amt17;

        //銷售18
        private System.Nullable<decimal> amt18;

        //銷售19
        private System.Nullable<decimal> amt19;

        //銷售20
        private System.Nullable<decimal> amt20;

        //銷售21
        private System.Nullable<decimal> amt21;

        //銷售22
        private System.Nullable<decimal> amt22;

        //銷售23
        private System.Nullable<decimal> amt23;

        //銷售24
        private System.Nullable<decimal> amt24;

        //銷售25
        private System.Nullable<decimal> amt25;

        //銷售26
        private System.Nullable<decimal> amt26;

        //銷售27
        private System.Nullable<decimal> amt27;

        //銷售28
        private System.Nullable<decimal> amt28;

        //銷售29
        private System.Nullable<decimal> amt29;

        //銷售30
        private System.Nullable<decimal> amt30;

        //銷售31
        private System.Nullable<decimal> amt31;

        //毛利1
        private System.Nullable<decimal> prof1;

        //毛利2
        private System.Nullable<decimal> prof2;

        //毛利3
        private System.Nullable<decimal> prof3;

        //毛利4
        private System.Nullable<decimal> prof4;

        //毛利5
        private System.Nullable<decimal> prof5;

        //毛利6
        private System.Nullable<decimal> prof6;

        //毛利7
        private System.Nullable<decimal> prof7;

        //毛利8
        private System.Nullable<decimal> prof8;

        //毛利9
        private System.Nullable<decimal> prof9;

        //毛利10
        private System.Nullable<decimal> prof10;

        //毛利11
        private System.Nullable<decimal> prof11;

        //毛利12
        private System.Nullable<decimal> prof12;

        //毛利13
        private System.Nullable<decimal> prof13;

        //毛利14
        private System.Nullable<decimal> prof14;

        //毛利15
        private System.Nullable<decimal> prof15;

        //毛利16
        private System.Nullable<decimal> prof16;

        //毛利17
        private System.Nullable<decimal> prof17;

        //毛利18
        private System.Nullable<decimal> prof18;

        //毛利19
        private System.Nullable<decimal> prof19;

        //毛利20
        private System.Nullable<decimal> prof20;

        //毛利21
        private System.Nullable<decimal> prof21;

        //毛利22
        private System.Nullable<decimal> prof22;

        //毛利23
        private System.Nullable<decimal> prof23;

        //毛利24
        private System.Nullable<decimal> prof24;

        //毛利25
        private System.Nullable<decimal> prof25;

        //毛利26
        private System.Nullable<decimal> prof26;

        //毛利27
        private System.Nullable<decimal> prof27;

        //毛利28
        private System.Nullable<decimal> prof28;

        //毛利29
        private System.Nullable<decimal> prof29;

        //毛利30
        private System.Nullable<decimal> prof30;

        //毛利31
        private System.Nullable<decimal> prof31;

        //銷售數1
        private System.Nullable<decimal> qty1;

        //銷售數2
        private System.Nullable<decimal> qty2;

        //銷售數3
        private System.Nullable<decimal> qty3;

        //銷售數4
        private System.Nullable<decimal> qty4;

        //銷售數5
        private System.Nullable<decimal> qty5;

        //銷售數6
        private System.Nullable<decimal> qty6;

        //銷售數7
        private System.Nullable<decimal> qty7;

        //銷售數8
        private System.Nullable<decimal> qty8;

        //銷售數9
        private System.Nullable<decimal> qty9;

        //銷售數10
        private System.Nullable<decimal> qty10;

        //銷售數11
        private System.Nullable<decimal> qty11;

        //銷售數12
        private System.Nullable<decimal> qty12;

        //銷售數13
        private System.Nullable<decimal> qty13;

        //銷售數14
        private System.Nullable<decimal> qty14;

        //銷售數15
        private System.Nullable<decimal> qty15;

        //銷售數16
        private System.Nullable<decimal> qty16;

        //銷售數17
        private System.Nullable<decimal> qty17;

        //銷售數18
        private System.Nullable<decimal> qty18;

        //銷售數19
        private System.Nullable<decimal> qty19;

        //銷售數20
        private System.Nullable<decimal> qty20;

        //銷售數21
        private System.Nullable<decimal> qty21;

        //銷售數22
        private System.Nullable<decimal> qty22;

        //銷售數23
        private System.Nullable<decimal> qty23;

        //銷售數24
        private System.Nullable<decimal> qty24;

        //銷售數25
        private System.Nullable<decimal> qty25;

        //銷售數26
        private System.Nullable<decimal> qty26;

        //銷售數27
        private System.Nullable<decimal> qty27;

        //銷售數28
        private System.Nullable<decimal> qty28;

        //銷售數29
        private System.Nullable<decimal> qty29;

        //銷售數30
        private System.Nullable<decimal> qty30;

        //銷售數31
        private System.Nullable<decimal> qty31;

        //分店代號
        public string branch_no
        {
            // Returns the stored code unchanged. It is null when the code was never assigned,
            // because this class gives the field no initial value.
            get
            {
                return this.branchNo;
            }
            // Stores the value as given, with no trimming and no empty-string check. A blank
            // string and null are both kept, and each reads back exactly as it was stored.
            set
            {
                this.branchNo = value;
            }
        }

        //分店名稱
        public string branch_name
        {
            // The name is stored apart from branch_no. Nothing here looks it up or checks that the
            // code and name belong together, so the caller that builds the row must set both.
            get
            {
                return this.branchName;
            }
            // Overwrites any earlier name, so the last assignment wins. Assigning null clears it
            // back to the same state as a new instance.
            set
            {
                this.branchName = value;
            }
        }

        //商品編號
        public string item_no
        {
            // Like the branch pair, item_no and item_name are stored separately and never
            // compared. A row can therefore carry an item code with a null name, or the reverse.
            get
            {
                return this.itemNo;
            }
            set
            {
                this.itemNo = value;
            }
        }

        //商品名稱
        public string item_name
        {
            get
            {
                return this.itemName;
            }
            // Accepts any string, including null, with no length limit and no format rule applied
            // here.
            set
            {
                this.itemName = value;
            }
        }

        //銷售1
        public System.Nullable<decimal> amt_1
        {
            // Returns null when the slot was never written, and null is distinct from 0m. Under C#
            // lifted arithmetic a null operand makes the whole sum null: amt_1 left null plus
            // amt_2 = 5m gives null. Totals across slots therefore need null handling, such as
            // GetValueOrDefault().
            get
            {
                return this.amt1;
            }
            // Stores the decimal exactly, with no rounding and no change of scale. 12.345m reads
            // back as 12.345m, and 1.50m keeps its trailing zero because decimal preserves scale.
            set
            {
                this.amt1 = value;
            }
        }

        //銷售2
        public System.Nullable<decimal> amt_2
        {
            // Each getter returns the field whose number matches its own name. All slots share one
            // type, so the compiler cannot tell whether a getter or setter is wired to the right
            // slot's field. When a slot is added or edited, check the name and the field by eye.
            get
            {
                return this.amt2;
            }
            set
            {
                this.amt2 = value;
            }
        }

        //銷售3
        public System.Nullable<decimal> amt_3
        {
            get
            {
                return this.amt3;
            }
            set
            {
                this.amt3 = value;
            }
        }

        //銷售4
        public System.Nullable<decimal> amt_4
        {
            get
            {
                return this.amt4;
            }
            set
            {
                this.amt4 = value;
            }
        }

        //銷售5
        public System.Nullable<decimal> amt_5
        {
            get
            {
                return this.amt5;
            }
            set
            {
                this.amt5 = value;
            }
        }

        //銷售6
        public System.Nullable<decimal> amt_6
        {
            get
            {
                return this.amt6;
            }
            set
            {
                this.amt6 = value;
            }
        }

        //銷售7
        public System.Nullable<decimal> amt_7
        {
            get
            {
                return this.amt7;
            }
            set
            {
                this.amt7 = value;
            }
        }

        //銷售8
        public System.Nullable<decimal> amt_8
        {
            get
            {
                return this.amt8;
            }
            set
            {
                this.amt8 = value;
            }
        }

        //銷售9
        public System.Nullable<decimal> amt_9
        {
            get
            {
                return this.amt9;
            }
            set
            {
                this.amt9 = value;
            }
        }

        //銷售10
        public System.Nullable<decimal> amt_10
        {
            get
            {
                return this.amt10;
            }
            set
            {
                this.amt10 = value;
            }
        }

        //銷售11
        public System.Nullable<decimal> amt_11
        {
            get
            {
                return this.amt11;
            }
            set
            {
                this.amt11 = value;
            }
        }

        //銷售12
        public System.Nullable<decimal> amt_12
        {
            get
            {
                return this.amt12;
            }
            set
            {
                this.amt12 = value;
            }
        }

        //銷售13
        public System.Nullable<decimal> amt_13
        {
            get
            {
                return this.amt13;
            }
            set
            {
                this.amt13 = value;
            }
        }

        //銷售14
        public System.Nullable<decimal> amt_14
        {
            get
            {
                return this.amt14;
            }
            set
            {
                this.amt14 = value;
            }
        }

        //銷售15
        public System.Nullable<decimal> amt_15
        {
            // Nothing but the number in the name ties a slot to a position in the report. The
            // class accepts a value in every slot from 1 to 31, whatever range the caller's data
            // covers.
            get
            {
                return this.amt15;
            }
            set
            {
                this.amt15 = value;
            }
        }

        //銷售16
        public System.Nullable<decimal> amt_16
        {
            get
            {
                return this.amt16;
            }
            set
            {
                this.amt16 = value;
            }
        }

        //銷售17
        public System.Nullable<decimal> amt_17
        {
            get
            {
                return this.amt17;
            }
            set
            {
                this.amt17 = value;
            }
        }

        //銷售18
        public System.Nullable<decimal> amt_18
        {
            get
            {
                return this.amt18;
            }
            set
            {
                this.amt18 = value;
            }
        }

        //銷售19
        public System.Nullable<decimal> amt_19
        {
            get
            {
                return this.amt19;
            }
            set
            {
                this.amt19 = value;
            }
        }

        //銷售20
        public System.Nullable<decimal> amt_20
        {
            // Any decimal is accepted here, including negative amounts. For example, -20m is
            // stored and returned unchanged.
            get
            {
                return this.amt20;
            }
            set
            {
                this.amt20 = value;
            }
        }

        //銷售21
        public System.Nullable<decimal> amt_21
        {
            get
            {
                return this.amt21;
            }
            set
            {
                this.amt21 = value;
            }
        }

        //銷售22
        public System.Nullable<decimal> amt_22
        {
            get
            {
                return this.amt22;
            }
            set
            {
                this.amt22 = value;
            }
        }

        //銷售23
        public System.Nullable<decimal> amt_23
        {
            get
            {
                return this.amt23;
            }
            set
            {
                this.amt23 = value;
            }
        }

        //銷售24
        public System.Nullable<decimal> amt_24
        {
            get
            {
                return this.amt24;
            }
            set
            {
                this.amt24 = value;
            }
        }

        //銷售25
        public System.Nullable<decimal> amt_25
        {
            get
            {
                return this.amt25;
            }
            set
            {
                this.amt25 = value;
            }
        }

        //銷售26
        public System.Nullable<decimal> amt_26
        {
            get
            {
                return this.amt26;
            }
            set
            {
                this.amt26 = value;
            }
        }

        //銷售27
        public System.Nullable<decimal> amt_27
        {
            get
            {
                return this.amt27;
            }
            set
            {
                this.amt27 = value;
            }
        }

        //銷售28
        public System.Nullable<decimal> amt_28
        {
            get
            {
                return this.amt28;
            }
            set
            {
                this.amt28 = value;
            }
        }

        //銷售29
        public System.Nullable<decimal> amt_29
        {
            // Slots 29 to 31 behave like all the others. Nothing here clears or rejects them, so a
            // caller that never fills them gets null back, not zero.
            get
            {
                return this.amt29;
            }
            set
            {
                this.amt29 = value;
            }
        }

        //銷售30
        public System.Nullable<decimal> amt_30
        {
            get
            {
                return this.amt30;
            }
            set
            {
                this.amt30 = value;
            }
        }

        //銷售31
        public System.Nullable<decimal> amt_31
        {
            // This is the highest sales slot. There is no slot 0 or 32, so numbering starts at 1,
            // and an index counted from zero must be shifted by one: position 0 maps to amt_1 and
            // position 30 maps to amt_31.
            get
            {
                return this.amt31;
            }
            set
            {
                this.amt31 = value;
            }
        }

        //毛利1
        public System.Nullable<decimal> prof_1
        {
            // Gross profit is not derived from amt_1 or from any other member; it holds whatever a
            // caller stored. Setting amt_1 = 100m and leaving prof_1 unset still reads back null
            // here.
            get
            {
                return this.prof1;
            }
            // Accepts any decimal, including negatives. A value of -3.5m is stored and returned
            // unchanged, because neither the type nor the setter restricts the sign.
            set
            {
                this.prof1 = value;
            }
        }

        //毛利2
        public System.Nullable<decimal> prof_2
        {
            // Each group is independent. Setting prof_2 does not touch amt_2 or qty_2, so the
            // three slots that share a number can be filled, left null or updated in any order.
            get
            {
                return this.prof2;
            }
            set
            {
                this.prof2 = value;
            }
        }

        //毛利3
        public System.Nullable<decimal> prof_3
        {
            get
            {
                return this.prof3;
            }
            set
            {
                this.prof3 = value;
            }
        }

        //毛利4
        public System.Nullable<decimal> prof_4
        {
            get
            {
                return this.prof4;
            }
            set
            {
                this.prof4 = value;
            }
        }

        //毛利5
        public System.Nullable<decimal> prof_5
        {
            get
            {
                return this.prof5;
            }
            set
            {
                this.prof5 = value;
            }
        }

        //毛利6
        public System.Nullable<decimal> prof_6
        {
            get
            {
                return this.prof6;
            }
            set
            {
                this.prof6 = value;
            }
        }

        //毛利7
        public System.Nullable<decimal> prof_7
        {
            get
            {
                return this.prof7;
            }
            set
            {
                this.prof7 = value;
            }
        }

        //毛利8
        public System.Nullable<decimal> prof_8
        {
            get
            {
                return this.prof8;
            }
            set
            {
                this.prof8 = value;
            }
        }

        //毛利9
        public System.Nullable<decimal> prof_9
        {
            get
            {
                return this.prof9;
            }
            set
            {
                this.prof9 = value;
            }
        }

        //毛利10
        public System.Nullable<decimal> prof_10
        {
            get
            {
                return this.prof10;
            }
            set
            {
                this.prof10 = value;
            }
        }

        //毛利11
        public System.Nullable<decimal> prof_11
        {
            get
            {
                return this.prof11;
            }
            set
            {
                this.prof11 = value;
            }
        }

        //毛利12
        public System.Nullable<decimal> prof_12
        {
            get
            {
                return this.prof12;
            }
            set
            {
                this.prof12 = value;
            }
        }

        //毛利13
        public System.Nullable<decimal> prof_13
        {
            get
            {
                return this.prof13;
            }
            set
            {
                this.prof13 = value;
            }
        }

        //毛利14
        public System.Nullable<decimal> prof_14
        {
            get
            {
                return this.prof14;
            }
            set
            {
                this.prof14 = value;
            }
        }

        //毛利15
        public System.Nullable<decimal> prof_15
        {
            get
            {
                return this.prof15;
            }
            set
            {
                this.prof15 = value;
            }
        }

        //毛利16
        public System.Nullable<decimal> prof_16
        {
            // A read has no side effects. A getter can be called repeatedly, for example once for
            // display and again for a total, and returns the same value each time unless a setter
            // ran in between.
            get
            {
                return this.prof16;
            }
            set
            {
                this.prof16 = value;
            }
        }

        //毛利17
        public System.Nullable<decimal> prof_17
        {
            get
            {
                return this.prof17;
            }
            set
            {
                this.prof17 = value;
            }
        }

        //毛利18
        public System.Nullable<decimal> prof_18
        {
            get
            {
                return this.prof18;
            }
            set
            {
                this.prof18 = value;
            }
        }

        //毛利19
        public System.Nullable<decimal> prof_19
        {
            get
            {
                return this.prof19;
            }
            set
            {
                this.prof19 = value;
            }
        }

        //毛利20
        public System.Nullable<decimal> prof_20
        {
            get
            {
                return this.prof20;
            }
            set
            {
                this.prof20 = value;
            }
        }

        //毛利21
        public System.Nullable<decimal> prof_21
        {
            get
            {
                return this.prof21;
            }
            set
            {
                this.prof21 = value;
            }
        }

        //毛利22
        public System.Nullable<decimal> prof_22
        {
            get
            {
                return this.prof22;
            }
            set
            {
                this.prof22 = value;
            }
        }

        //毛利23
        public System.Nullable<decimal> prof_23
        {
            get
            {
                return this.prof23;
            }
            set
            {
                this.prof23 = value;
            }
        }

        //毛利24
        public System.Nullable<decimal> prof_24
        {
            // Values from different groups are never combined here. Any ratio such as profit over
            // sales must be worked out by the caller, which must also handle a null or 0m
            // denominator.
            get
            {
                return this.prof24;
            }
            set
            {
                this.prof24 = value;
            }
        }

        //毛利25
        public System.Nullable<decimal> prof_25
        {
            get
            {
                return this.prof25;
            }
            set
            {
                this.prof25 = value;
            }
        }

        //毛利26
        public System.Nullable<decimal> prof_26
        {
            get
            {
                return this.prof26;
            }
            set
            {
                this.prof26 = value;
            }
        }

        //毛利27
        public System.Nullable<decimal> prof_27
        {
            get
            {
                return this.prof27;
            }
            set
            {
                this.prof27 = value;
            }
        }

        //毛利28
        public System.Nullable<decimal> prof_28
        {
            get
            {
                return this.prof28;
            }
            set
            {
                this.prof28 = value;
            }
        }

        //毛利29
        public System.Nullable<decimal> prof_29
        {
            get
            {
                return this.prof29;
            }
            set
            {
                this.prof29 = value;
            }
        }

        //毛利30
        public System.Nullable<decimal> prof_30
        {
            get
            {
                return this.prof30;
            }
            set
            {
                this.prof30 = value;
            }
        }

        //毛利31
        public System.Nullable<decimal> prof_31
        {
            // This is the last profit slot. Like amt_31 it closes the fixed range 1 to 31. A
            // further slot would need both a new private field and a new property wired to that
            // field.
            get
            {
                return this.prof31;
            }
            set
            {
                this.prof31 = value;
            }
        }

        //銷售數1
        public System.Nullable<decimal> qty_1
        {
            // Quantity is a decimal, not an integer type, so fractional amounts such as 0.5m or
            // 2.25m are kept exactly as stored.
            get
            {
                return this.qty1;
            }
            // No check ties qty_1 to amt_1. A quantity of 0m alongside a nonzero amount, or the
            // reverse, is stored without complaint.
            set
            {
                this.qty1 = value;
            }
        }

        //銷售數2
        public System.Nullable<decimal> qty_2
        {
            get
            {
                return this.qty2;
            }
            set
            {
                this.qty2 = value;
            }
        }

        //銷售數3
        public System.Nullable<decimal> qty_3
        {
            get
            {
                return this.qty3;
            }
            set
            {
                this.qty3 = value;
            }
        }

        //銷售數4
        public System.Nullable<decimal> qty_4
        {
            get
            {
                return this.qty4;
            }
            set
            {
                this.qty4 = value;
            }
        }

        //銷售數5
        public System.Nullable<decimal> qty_5
        {
            get
            {
                return this.qty5;
            }
            set
            {
                this.qty5 = value;
            }
        }

        //銷售數6
        public System.Nullable<decimal> qty_6
        {
            get
            {
                return this.qty6;
            }
            set
            {
                this.qty6 = value;
            }
        }

        //銷售數7
        public System.Nullable<decimal> qty_7
        {
            get
            {
                return this.qty7;
            }
            set
            {
                this.qty7 = value;
            }
        }

        //銷售數8
        public System.Nullable<decimal> qty_8
        {
            get
            {
                return this.qty8;
            }
            set
            {
                this.qty8 = value;
            }
        }

        //銷售數9
        public System.Nullable<decimal> qty_9
        {
            get
            {
                return this.qty9;
            }
            set
            {
                this.qty9 = value;
            }
        }

        //銷售數10
        public System.Nullable<decimal> qty_10
        {
            // A stored 0m and an unset null stay distinct, so a reader can tell a slot that was
            // explicitly written as zero from one that was never filled.
            get
            {
                return this.qty10;
            }
            set
            {
                this.qty10 = value;
            }
        }

        //銷售數11
        public System.Nullable<decimal> qty_11
        {
            get
            {
                return this.qty11;
            }
            set
            {
                this.qty11 = value;
            }
        }

        //銷售數12
        public System.Nullable<decimal> qty_12
        {
            get
            {
                return this.qty12;
            }
            set
            {
                this.qty12 = value;
            }
        }

        //銷售數13
        public System.Nullable<decimal> qty_13
        {
            get
            {
                return this.qty13;
            }
            set
            {
                this.qty13 = value;
            }
        }

        //銷售數14
        public System.Nullable<decimal> qty_14
        {
            get
            {
                return this.qty14;
            }
            set
            {
                this.qty14 = value;
            }
        }

        //銷售數15
        public System.Nullable<decimal> qty_15
        {
            get
            {
                return this.qty15;
            }
            set
            {
                this.qty15 = value;
            }
        }

        //銷售數16
        public System.Nullable<decimal> qty_16
        {
            get
            {
                return this.qty16;
            }
            set
            {
                this.qty16 = value;
            }
        }

        //銷售數17
        public System.Nullable<decimal> qty_17
        {
            get
            {
                return this.qty17;
            }
            set
            {
                this.qty17 = value;
            }
        }

        //銷售數18
        public System.Nullable<decimal> qty_18
        {
            get
            {
                return this.qty18;
            }
            set
            {
                this.qty18 = value;
            }
        }

        //銷售數19
        public System.Nullable<decimal> qty_19
        {
            get
            {
                return this.qty19;
            }
            set
            {
                this.qty19 = value;
            }
        }

        //銷售數20
        public System.Nullable<decimal> qty_20
        {
            // A negative quantity is accepted like any other decimal. For example, -1m is kept
            // unchanged and summed as given by whatever code totals the slots.
            get
            {
                return this.qty20;
            }
            set
            {
                this.qty20 = value;
            }
        }

        //銷售數21
        public System.Nullable<decimal> qty_21
        {
            get
            {
                return this.qty21;
            }
            set
            {
                this.qty21 = value;
            }
        }

        //銷售數22
        public System.Nullable<decimal> qty_22
        {
            get
            {
                return this.qty22;
            }
            set
            {
                this.qty22 = value;
            }
        }

        //銷售數23
        public System.Nullable<decimal> qty_23
        {
            get
            {
                return this.qty23;
            }
            set
            {
                this.qty23 = value;
            }
        }

        //銷售數24
        public System.Nullable<decimal> qty_24
        {
            get
            {
                return this.qty24;
            }
            set
            {
                this.qty24 = value;
            }
        }

        //銷售數25
        public System.Nullable<decimal> qty_25
        {
            get
            {
                return this.qty25;
            }
            set
            {
                this.qty25 = value;
            }
        }

        //銷售數26
        public System.Nullable<decimal> qty_26
        {
            get
            {
                return this.qty26;
            }
            set
            {
                this.qty26 = value;
            }
        }

        //銷售數27
        public System.Nullable<decimal> qty_27
        {
            get
            {
                return this.qty27;
            }
            set
            {
                this.qty27 = value;
            }
        }

        //銷售數28
        public System.Nullable<decimal> qty_28
        {
            get
            {
                return this.qty28;
            }
            set
            {
                this.qty28 = value;
            }
        }

        //銷售數29
        public System.Nullable<decimal> qty_29
        {
            get
            {
                return this.qty29;
            }
            set
            {
                this.qty29 = value;
            }
        }

        //銷售數30
        public System.Nullable<decimal> qty_30
        {
            get
            {
                return this.qty30;
            }
            set
            {
                this.qty30 = value;
            }
        }

        //銷售數31
        public System.Nullable<decimal> qty_31
        {
            // This is the last member of the class. With it the row holds 31 slots in each of the
            // amt, prof and qty groups, 93 nullable decimals in total.
            get
            {
                return this.qty31;
            }
            // As with every setter here, only this assignment changes the slot's field within the
            // class. The value read back is exactly the last one written through the property.
            set
            {
                this.qty31 = value;
            }
        }
    }
}
