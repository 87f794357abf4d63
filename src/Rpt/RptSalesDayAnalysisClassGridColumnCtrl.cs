/*
 * Builds the grid column list for a 31-day per-day sales report. After the base class has had its
 * turn with the caller's list, it appends one quantity column for each day from 1 to 31. It then
 * adds the 31 daily sales-amount columns and the 31 daily gross-profit columns, depending on the
 * price rights returned for the operator. Every column is a fresh t_sys_grid_column_setting with
 * flag "RptSalesDayAnalysisClass", right-aligned cells, centred headers and the "amount"
 * formatter. The three column families therefore differ only in field prefix, title, width and
 * orderIndex. All the work happens in one override that grows the list passed in and returns
 * nothing, so the caller reads the enlarged list afterwards.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品31天流水
    /// </summary>
    public class RptSalesDayAnalysisClassGridColumnCtrl : BaseGridColumnCtrl
    {

        /// <summary>
        /// Extends the caller-owned cols list in place, in this order: the base columns, then the
        /// 31 qty_ columns with no condition, then the amt_ and prof_ blocks gated by price rights.
        /// With 所有价格权限, or with both 会员进货价权限 and 会员零售价权限, it adds 93 columns. With just one of the
        /// two member rights it adds 62. With none of the three, including an empty rights list, it
        /// adds only the 31 quantity columns. cols must not be null because Add is called on it.
        /// The columns added here are not checked against entries already in the list.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Runs before anything else, so whatever the base class does to cols for this operator
            // happens first. The report's own columns therefore land after any entries the base
            // call leaves in the list.
            base.DealColumnsWithOperRights(operId, cols);
            // A new OperGrantService is created on every call and nothing from it is kept on the
            // instance, so each call looks up the operator's rights afresh.
            OperGrantService hs = new OperGrantService();
            // This list alone decides which of the three column families appear. It is only
            // queried with Contains against three PriceGrantType values, so any other values it
            // holds have no effect here and its order does not matter.
            List<PriceGrantType> priceRights = hs.GetPriceRights(operId);
            // Template for every column built below; only field, title, width and orderIndex
            // change from one column to the next. The yes/no settings are strings: sortable,
            // hidden and checkbox are "0", and isPrint is "1". editor, styler and operId are empty
            // strings. The day number appears in the field suffix and the title prefix, and offset
            // by one in orderIndex, so day 1 gets 2. This column is always the first one the
            // method appends.
            t_sys_grid_column_setting col_001 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_1",
                title = "1日销售量",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 2,
                operId = ""
            };
            // Day 2 quantity: orderIndex 3 is 2 + 1, and it is always appended as the second new
            // entry in cols.
            t_sys_grid_column_setting col_002 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_2",
                title = "2日销售量",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            // Day 3 quantity: orderIndex 4 follows from 3 + 1; unconditionally the third new
            // entry.
            t_sys_grid_column_setting col_003 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_3",
                title = "3日销售量",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            // Day 4 quantity: orderIndex 5 (4 + 1), appended fourth whatever rights the operator
            // holds.
            t_sys_grid_column_setting col_004 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_4",
                title = "4日销售量",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            // Day 5 quantity: orderIndex 6 is 5 + 1, and it takes new position 5 on every call.
            t_sys_grid_column_setting col_005 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_5",
                title = "5日销售量",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            // Day 6 quantity: orderIndex 7 from 6 + 1; sixth column appended, with no rights
            // check.
            t_sys_grid_column_setting col_006 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_6",
                title = "6日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            // Day 7 quantity: orderIndex 8 (7 + 1), appended as the seventh new entry.
            t_sys_grid_column_setting col_007 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_7",
                title = "7日销售量",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // Day 8 quantity: orderIndex 9 is 8 + 1; always the eighth column this method adds.
            t_sys_grid_column_setting col_008 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_8",
                title = "8日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            // Day 9 quantity: orderIndex 10 (9 + 1), new position 9 regardless of price rights.
            t_sys_grid_column_setting col_009 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_9",
                title = "9日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // Day 10 quantity: orderIndex 11 from 10 + 1; tenth new entry on every call.
            t_sys_grid_column_setting col_010 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_10",
                title = "10日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            // Day 11 quantity: orderIndex 12 is 11 + 1, appended eleventh.
            t_sys_grid_column_setting col_011 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_11",
                title = "11日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            // Day 12 quantity: orderIndex 13 (12 + 1); always the twelfth new column.
            t_sys_grid_column_setting col_012 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_12",
                title = "12日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            // Day 13 quantity: orderIndex 14 from 13 + 1, appended as new entry 13.
            t_sys_grid_column_setting col_013 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_13",
                title = "13日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            // Day 14 quantity: orderIndex 15 is 14 + 1; the fourteenth column added, with no
            // rights check.
            t_sys_grid_column_setting col_014 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_14",
                title = "14日销售量",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            // Day 15 quantity: orderIndex 16 (15 + 1), new position 15 on every call.
            t_sys_grid_column_setting col_015 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_15",
                title = "15日销售量",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            // Day 16 quantity: orderIndex 17 from 16 + 1; sixteenth new entry.
            t_sys_grid_column_setting col_016 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_16",
                title = "16日销售量",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };

            // Day 17 quantity: orderIndex 18 is 17 + 1, appended seventeenth whatever the rights
            // list holds.
            t_sys_grid_column_setting col_017 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_17",
                title = "17日销售量",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            // Day 18 quantity: orderIndex 19 (18 + 1); always the eighteenth new column.
            t_sys_grid_column_setting col_018 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_18",
                title = "18日销售量",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            // Day 19 quantity: orderIndex 20 from 19 + 1, new position 19.
            t_sys_grid_column_setting col_019 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_19",
                title = "19日销售量",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = ""
            };

            // Day 20 quantity: orderIndex 21 is 20 + 1; appended twentieth on every call.
            t_sys_grid_column_setting col_020 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_20",
                title = "20日销售量",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };

            // Day 21 quantity: orderIndex 22 (21 + 1), the twenty-first new entry.
            t_sys_grid_column_setting col_021 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_21",
                title = "21日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = ""
            };

            // Day 22 quantity: orderIndex 23 from 22 + 1; unconditionally new position 22.
            t_sys_grid_column_setting col_022 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_22",
                title = "22日销售量",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = ""
            };

            // Day 23 quantity: orderIndex 24 is 23 + 1, appended as the twenty-third new column.
            t_sys_grid_column_setting col_023 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_23",
                title = "23日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 24,
                operId = ""
            };

            // Day 24 quantity: orderIndex 25 (24 + 1); new position 24, with no rights check.
            t_sys_grid_column_setting col_024 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_24",
                title = "24日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 25,
                operId = ""
            };

            // Day 25 quantity: orderIndex 26 from 25 + 1, appended twenty-fifth.
            t_sys_grid_column_setting col_025 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_25",
                title = "25日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 26,
                operId = ""
            };
            // Day 26 quantity: orderIndex 27 is 26 + 1; always new entry 26.
            t_sys_grid_column_setting col_026 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_26",
                title = "26日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 27,
                operId = ""
            };
            // Day 27 quantity: orderIndex 28 (27 + 1), the twenty-seventh column added.
            t_sys_grid_column_setting col_027 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_27",
                title = "27日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 28,
                operId = ""
            };
            // Day 28 quantity: orderIndex 29 from 28 + 1; new position 28 on every call.
            t_sys_grid_column_setting col_028 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_28",
                title = "28日销售量",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 29,
                operId = ""
            };
            // Day 29 quantity: orderIndex 30 is 29 + 1, appended twenty-ninth.
            t_sys_grid_column_setting col_029 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_29",
                title = "29日销售量",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 30,
                operId = ""
            };
            // Day 30 quantity: orderIndex 31 (30 + 1); thirtieth new entry whatever the rights.
            t_sys_grid_column_setting col_030 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_30",
                title = "30日销售量",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 31,
                operId = ""
            };
            // Day 31 quantity: orderIndex 32 is 31 + 1. This is the last column the method appends
            // without consulting the rights list.
            t_sys_grid_column_setting col_031 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "qty_31",
                title = "31日销售量",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 32,
                operId = ""
            };



            // First of the daily sales-amount columns, with field prefix amt_ and title suffix 售额.
            // It follows the same template and uses orderIndex equal to the day plus one, so day 1
            // gets 2. All 31 amount columns are built on every call but reach cols only when a
            // rights check passes, and then this one is the 32nd column the method appends.
            t_sys_grid_column_setting col_101 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_1",
                title = "1日售额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 2,
                operId = ""
            };
            // Day 2 amount: orderIndex 3 (2 + 1); when the rights allow it, it becomes the 33rd
            // new entry.
            t_sys_grid_column_setting col_102 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_2",
                title = "2日售额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            // Day 3 amount: orderIndex 4 from 3 + 1; new position 34 when appended.
            t_sys_grid_column_setting col_103 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_3",
                title = "3日售额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };
            // Day 4 amount: orderIndex 5 is 4 + 1, and it lands at new position 35 if the amount
            // block is granted.
            t_sys_grid_column_setting col_104 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_4",
                title = "4日售额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };
            // Day 5 amount: orderIndex 6 (5 + 1); 36th new entry when added.
            t_sys_grid_column_setting col_105 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_5",
                title = "5日售额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            // Day 6 amount: orderIndex 7 from 6 + 1, new position 37 under either granting branch.
            t_sys_grid_column_setting col_106 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_6",
                title = "6日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };
            // Day 7 amount: orderIndex 8 is 7 + 1; appended 38th when the rights allow.
            t_sys_grid_column_setting col_107 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_7",
                title = "7日售额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            // Day 8 amount: orderIndex 9 (8 + 1), new position 39 if added.
            t_sys_grid_column_setting col_108 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_8",
                title = "8日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };
            // Day 9 amount: orderIndex 10 from 9 + 1; 40th new entry when the amount block goes
            // in.
            t_sys_grid_column_setting col_109 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_9",
                title = "9日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            // Day 10 amount: orderIndex 11 is 10 + 1, new position 41 when granted.
            t_sys_grid_column_setting col_110 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_10",
                title = "10日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            // Day 11 amount: orderIndex 12 (11 + 1); appended 42nd if allowed.
            t_sys_grid_column_setting col_111 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_11",
                title = "11日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            // Day 12 amount: orderIndex 13 from 12 + 1, new position 43.
            t_sys_grid_column_setting col_112 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_12",
                title = "12日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };
            // Day 13 amount: orderIndex 14 is 13 + 1; 44th new entry when added.
            t_sys_grid_column_setting col_113 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_13",
                title = "13日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };
            // Day 14 amount: orderIndex 15 (14 + 1), new position 45 under either granting branch.
            t_sys_grid_column_setting col_114 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_14",
                title = "14日售额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };
            // Day 15 amount: orderIndex 16 from 15 + 1; appended 46th when the rights allow.
            t_sys_grid_column_setting col_115 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_15",
                title = "15日售额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };
            // Day 16 amount: orderIndex 17 is 16 + 1, new position 47 if added.
            t_sys_grid_column_setting col_116 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_16",
                title = "16日售额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = ""
            };

            // Day 17 amount: orderIndex 18 (17 + 1); 48th new entry when granted.
            t_sys_grid_column_setting col_117 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_17",
                title = "17日售额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = ""
            };

            // Day 18 amount: orderIndex 19 from 18 + 1, new position 49.
            t_sys_grid_column_setting col_118 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_18",
                title = "18日售额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            // Day 19 amount: orderIndex 20 is 19 + 1; appended 50th if the amount block goes in.
            t_sys_grid_column_setting col_119 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_19",
                title = "19日售额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = ""
            };

            // Day 20 amount: orderIndex 21 (20 + 1), new position 51 when added.
            t_sys_grid_column_setting col_120 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_20",
                title = "20日售额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = ""
            };

            // Day 21 amount: orderIndex 22 from 21 + 1; 52nd new entry under either granting
            // branch.
            t_sys_grid_column_setting col_121 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_21",
                title = "21日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 22,
                operId = ""
            };

            // Day 22 amount: orderIndex 23 is 22 + 1, new position 53 when granted.
            t_sys_grid_column_setting col_122 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_22",
                title = "22日售额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 23,
                operId = ""
            };

            // Day 23 amount: orderIndex 24 (23 + 1); appended 54th if allowed.
            t_sys_grid_column_setting col_123 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_23",
                title = "23日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 24,
                operId = ""
            };

            // Day 24 amount: orderIndex 25 from 24 + 1, new position 55.
            t_sys_grid_column_setting col_124 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_24",
                title = "24日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 25,
                operId = ""
            };

            // Day 25 amount: orderIndex 26 is 25 + 1; 56th new entry when added.
            t_sys_grid_column_setting col_125 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_25",
                title = "25日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 26,
                operId = ""
            };
            // Day 26 amount: orderIndex 27 (26 + 1), new position 57 if the rights allow.
            t_sys_grid_column_setting col_126 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_26",
                title = "26日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 27,
                operId = ""
            };
            // Day 27 amount: orderIndex 28 from 27 + 1; appended 58th when granted.
            t_sys_grid_column_setting col_127 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_27",
                title = "27日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 28,
                operId = ""
            };
            // Day 28 amount: orderIndex 29 is 28 + 1, new position 59.
            t_sys_grid_column_setting col_128 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_28",
                title = "28日售额",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 29,
                operId = ""
            };
            // Day 29 amount: orderIndex 30 (29 + 1); 60th new entry when added.
            t_sys_grid_column_setting col_129 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_29",
                title = "29日售额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 30,
                operId = ""
            };
            // Day 30 amount: orderIndex 31 from 30 + 1, new position 61 if the amount block goes
            // in.
            t_sys_grid_column_setting col_130 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_30",
                title = "30日售额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 31,
                operId = ""
            };
            // Day 31 amount: orderIndex 32 is 31 + 1. When added it is the 62nd new entry and
            // closes the amount block.
            t_sys_grid_column_setting col_131 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "amt_31",
                title = "31日售额",
                width = 100,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 32,
                operId = ""
            };

            // First of the daily gross-profit columns, with field prefix prof_ and title suffix
            // 毛利. Here orderIndex is the day plus 32, so day 1 gets 33 and day 31 gets 63. When
            // appended it is the 63rd new column if the amount block went in before it, or the
            // 32nd if only the profit block is allowed.
            t_sys_grid_column_setting col_201 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_1",
                title = "1日毛利",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 33,
                operId = ""
            };
            // Day 2 profit: orderIndex 34 is 2 + 32; new position 64 after the amount block, or 33
            // without it.
            t_sys_grid_column_setting col_202 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_2",
                title = "2日毛利",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 34,
                operId = ""
            };
            // Day 3 profit: orderIndex 35 (3 + 32); appended 65th with amounts, 34th without.
            t_sys_grid_column_setting col_203 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_3",
                title = "3日毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 35,
                operId = ""
            };
            // Day 4 profit: orderIndex 36 from 4 + 32; new position 66, or 35 when amounts are not
            // granted.
            t_sys_grid_column_setting col_204 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_4",
                title = "4日毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 36,
                operId = ""
            };
            // Day 5 profit: orderIndex 37 is 5 + 32; 67th new entry with amounts, otherwise 36th.
            t_sys_grid_column_setting col_205 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_5",
                title = "5日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 37,
                operId = ""
            };
            // Day 6 profit: orderIndex 38 (6 + 32); position 68 or 37, depending on whether the
            // amount block was added.
            t_sys_grid_column_setting col_206 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_6",
                title = "6日毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 38,
                operId = ""
            };
            // Day 7 profit: orderIndex 39 from 7 + 32; appended 69th with amounts, 38th without.
            t_sys_grid_column_setting col_207 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_7",
                title = "7日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 39,
                operId = ""
            };
            // Day 8 profit: orderIndex 40 is 8 + 32; new position 70, or 39 if only profits are
            // allowed.
            t_sys_grid_column_setting col_208 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_8",
                title = "8日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 40,
                operId = ""
            };
            // Day 9 profit: orderIndex 41 (9 + 32); 71st new entry with amounts, 40th without.
            t_sys_grid_column_setting col_209 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_9",
                title = "9日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 41,
                operId = ""
            };
            // Day 10 profit: orderIndex 42 from 10 + 32; position 72 or 41.
            t_sys_grid_column_setting col_210 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_10",
                title = "10日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 42,
                operId = ""
            };
            // Day 11 profit: orderIndex 43 is 11 + 32; appended 73rd after amounts, 42nd
            // otherwise.
            t_sys_grid_column_setting col_211 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_11",
                title = "11日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 43,
                operId = ""
            };
            // Day 12 profit: orderIndex 44 (12 + 32); new position 74, or 43 when amounts are
            // absent.
            t_sys_grid_column_setting col_212 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_12",
                title = "12日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 44,
                operId = ""
            };
            // Day 13 profit: orderIndex 45 from 13 + 32; 75th new entry with amounts, 44th
            // without.
            t_sys_grid_column_setting col_213 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_13",
                title = "13日毛利",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 45,
                operId = ""
            };
            // Day 14 profit: orderIndex 46 is 14 + 32; position 76 or 45.
            t_sys_grid_column_setting col_214 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_14",
                title = "14日毛利",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 46,
                operId = ""
            };
            // Day 15 profit: orderIndex 47 (15 + 32); appended 77th with amounts, 46th without.
            t_sys_grid_column_setting col_215 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_15",
                title = "15日毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 47,
                operId = ""
            };
            // Day 16 profit: orderIndex 48 from 16 + 32; new position 78, or 47 if only profits
            // are granted.
            t_sys_grid_column_setting col_216 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_16",
                title = "16日毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 48,
                operId = ""
            };

            // Day 17 profit: orderIndex 49 is 17 + 32; 79th new entry after amounts, otherwise
            // 48th.
            t_sys_grid_column_setting col_217 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_17",
                title = "17日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 49,
                operId = ""
            };

            // Day 18 profit: orderIndex 50 (18 + 32); position 80 or 49.
            t_sys_grid_column_setting col_218 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_18",
                title = "18日毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 50,
                operId = ""
            };

            // Day 19 profit: orderIndex 51 from 19 + 32; appended 81st with amounts, 50th without.
            t_sys_grid_column_setting col_219 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_19",
                title = "19日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 51,
                operId = ""
            };

            // Day 20 profit: orderIndex 52 is 20 + 32; new position 82, or 51 when amounts are
            // absent.
            t_sys_grid_column_setting col_220 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_20",
                title = "20日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 52,
                operId = ""
            };

            // Day 21 profit: orderIndex 53 (21 + 32); 83rd new entry with amounts, 52nd without.
            t_sys_grid_column_setting col_221 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_21",
                title = "21日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 53,
                operId = ""
            };

            // Day 22 profit: orderIndex 54 from 22 + 32; position 84 or 53.
            t_sys_grid_column_setting col_222 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_22",
                title = "22日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 54,
                operId = ""
            };

            // Day 23 profit: orderIndex 55 is 23 + 32; appended 85th after amounts, 54th
            // otherwise.
            t_sys_grid_column_setting col_223 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_23",
                title = "23日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 55,
                operId = ""
            };

            // Day 24 profit: orderIndex 56 (24 + 32); new position 86, or 55 if only profits are
            // allowed.
            t_sys_grid_column_setting col_224 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_24",
                title = "24日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 56,
                operId = ""
            };

            // Day 25 profit: orderIndex 57 from 25 + 32; 87th new entry with amounts, 56th
            // without.
            t_sys_grid_column_setting col_225 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_25",
                title = "25日毛利",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 57,
                operId = ""
            };
            // Day 26 profit: orderIndex 58 is 26 + 32; position 88 or 57.
            t_sys_grid_column_setting col_226 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_26",
                title = "26日毛利",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 58,
                operId = ""
            };
            // Day 27 profit: orderIndex 59 (27 + 32); appended 89th with amounts, 58th without.
            t_sys_grid_column_setting col_227 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_27",
                title = "27日毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 59,
                operId = ""
            };
            // Day 28 profit: orderIndex 60 from 28 + 32; new position 90, or 59 when amounts are
            // absent.
            t_sys_grid_column_setting col_228 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_28",
                title = "28日毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 60,
                operId = ""
            };
            // Day 29 profit: orderIndex 61 is 29 + 32; 91st new entry after amounts, 60th
            // otherwise.
            t_sys_grid_column_setting col_229 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_29",
                title = "29日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 61,
                operId = ""
            };
            // Day 30 profit: orderIndex 62 (30 + 32); position 92 or 61.
            t_sys_grid_column_setting col_230 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_30",
                title = "30日毛利",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 62,
                operId = ""
            };
            // Day 31 profit: orderIndex 63 is 31 + 32, the highest value set in this method. It is
            // appended 93rd with amounts, or 62nd without.
            t_sys_grid_column_setting col_231 = new t_sys_grid_column_setting()
            {
                flag = "RptSalesDayAnalysisClass",
                field = "prof_31",
                title = "31日毛利",
                width = 110,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 63,
                operId = ""
            };

            // The 31 quantity columns are appended with no condition and in day order, so an
            // operator with no price rights still sees every day's quantity.
            cols.Add(col_001);
            cols.Add(col_002);
            cols.Add(col_003);
            cols.Add(col_004);
            cols.Add(col_005);
            cols.Add(col_006);
            cols.Add(col_007);
            cols.Add(col_008);
            cols.Add(col_009);
            cols.Add(col_010);
            cols.Add(col_011);
            cols.Add(col_012);
            cols.Add(col_013);
            cols.Add(col_014);
            cols.Add(col_015);
            cols.Add(col_016);
            cols.Add(col_017);
            cols.Add(col_018);
            cols.Add(col_019);
            cols.Add(col_020);
            cols.Add(col_021);
            cols.Add(col_022);
            cols.Add(col_023);
            cols.Add(col_024);
            cols.Add(col_025);
            cols.Add(col_026);
            cols.Add(col_027);
            cols.Add(col_028);
            cols.Add(col_029);
            cols.Add(col_030);
            // Closes the unconditional block at 31 new entries; everything appended after this
            // depends on the rights list.
            cols.Add(col_031);

            // Full price rights win outright: both the amount and profit blocks are added, and the
            // member-level checks in the else branch are never reached. A rights list holding all
            // three values therefore still gets each column only once.
            if (priceRights.Contains(PriceGrantType.所有价格权限))
            {
                // Amount columns go in day order directly after the quantity columns, taking new
                // positions 32 through 62.
                cols.Add(col_101);
                cols.Add(col_102);
                cols.Add(col_103);
                cols.Add(col_104);
                cols.Add(col_105);
                cols.Add(col_106);
                cols.Add(col_107);
                cols.Add(col_108);
                cols.Add(col_109);
                cols.Add(col_110);
                cols.Add(col_111);
                cols.Add(col_112);
                cols.Add(col_113);
                cols.Add(col_114);
                cols.Add(col_115);
                cols.Add(col_116);
                cols.Add(col_117);
                cols.Add(col_118);
                cols.Add(col_119);
                cols.Add(col_120);
                cols.Add(col_121);
                cols.Add(col_122);
                cols.Add(col_123);
                cols.Add(col_124);
                cols.Add(col_125);
                cols.Add(col_126);
                cols.Add(col_127);
                cols.Add(col_128);
                cols.Add(col_129);
                cols.Add(col_130);
                // Closes the amount block at the 62nd new entry.
                cols.Add(col_131);

                // Profit columns follow the amounts in day order, taking new positions 63 through
                // 93.
                cols.Add(col_201);
                cols.Add(col_202);
                cols.Add(col_203);
                cols.Add(col_204);
                cols.Add(col_205);
                cols.Add(col_206);
                cols.Add(col_207);
                cols.Add(col_208);
                cols.Add(col_209);
                cols.Add(col_210);
                cols.Add(col_211);
                cols.Add(col_212);
                cols.Add(col_213);
                cols.Add(col_214);
                cols.Add(col_215);
                cols.Add(col_216);
                cols.Add(col_217);
                cols.Add(col_218);
                cols.Add(col_219);
                cols.Add(col_220);
                cols.Add(col_221);
                cols.Add(col_222);
                cols.Add(col_223);
                cols.Add(col_224);
                cols.Add(col_225);
                cols.Add(col_226);
                cols.Add(col_227);
                cols.Add(col_228);
                cols.Add(col_229);
                cols.Add(col_230);
                // With full rights the method ends here, having appended 93 columns in total.
                cols.Add(col_231);

            }
            else
            {
                // Without full rights, the two member-level rights are tested independently, so
                // either, both or neither may hold. Neither gives 31 new columns in total, one
                // gives 62, and both give 93, the same set and order as the full-rights branch.
                if (priceRights.Contains(PriceGrantType.会员进货价权限))
                {
                    // Same amount block in the same order as in the full-rights branch, so its
                    // positions 32 to 62 are unchanged.
                    cols.Add(col_101);
                    cols.Add(col_102);
                    cols.Add(col_103);
                    cols.Add(col_104);
                    cols.Add(col_105);
                    cols.Add(col_106);
                    cols.Add(col_107);
                    cols.Add(col_108);
                    cols.Add(col_109);
                    cols.Add(col_110);
                    cols.Add(col_111);
                    cols.Add(col_112);
                    cols.Add(col_113);
                    cols.Add(col_114);
                    cols.Add(col_115);
                    cols.Add(col_116);
                    cols.Add(col_117);
                    cols.Add(col_118);
                    cols.Add(col_119);
                    cols.Add(col_120);
                    cols.Add(col_121);
                    cols.Add(col_122);
                    cols.Add(col_123);
                    cols.Add(col_124);
                    cols.Add(col_125);
                    cols.Add(col_126);
                    cols.Add(col_127);
                    cols.Add(col_128);
                    cols.Add(col_129);
                    cols.Add(col_130);
                    // If 会员零售价权限 is absent, the method stops after this column with 62 new
                    // entries.
                    cols.Add(col_131);
                }

                // Tested even when the amount check failed, so the profit block can appear without
                // the amount block. In that case it starts right after the quantity columns, at
                // new position 32.
                if (priceRights.Contains(PriceGrantType.会员零售价权限))
                {
                    // First profit column in this branch: the 63rd new entry if amounts were
                    // added, otherwise the 32nd.
                    cols.Add(col_201);
                    cols.Add(col_202);
                    cols.Add(col_203);
                    cols.Add(col_204);
                    cols.Add(col_205);
                    cols.Add(col_206);
                    cols.Add(col_207);
                    cols.Add(col_208);
                    cols.Add(col_209);
                    cols.Add(col_210);
                    cols.Add(col_211);
                    cols.Add(col_212);
                    cols.Add(col_213);
                    cols.Add(col_214);
                    cols.Add(col_215);
                    cols.Add(col_216);
                    cols.Add(col_217);
                    cols.Add(col_218);
                    cols.Add(col_219);
                    cols.Add(col_220);
                    cols.Add(col_221);
                    cols.Add(col_222);
                    cols.Add(col_223);
                    cols.Add(col_224);
                    cols.Add(col_225);
                    cols.Add(col_226);
                    cols.Add(col_227);
                    cols.Add(col_228);
                    cols.Add(col_229);
                    cols.Add(col_230);
                    // Final column in every path that grants profit columns: new position 93 with
                    // amounts, or 62 without.
                    cols.Add(col_231);
                }
            }
        }
    }
}
