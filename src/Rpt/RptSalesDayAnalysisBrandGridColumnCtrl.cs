/*
 * Builds the column list for a per-day report grid. The grid has up to three groups of 31 numeric
 * columns, one column per day of the month, keyed by the fields qty_n, amt_n and prof_n. The
 * single override first hands the list to the base class. It then always appends the qty group,
 * and appends each of the other two groups only when the operator's price rights contain the
 * matching PriceGrantType values. Those rights are fetched once per call through OperGrantService.
 * The caller's list is changed in place and nothing is returned, so the caller reads the result
 * from the same list it passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Web;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;

using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Column controller for the grid flagged RptSalesDayAnalysisBrand. It declares no fields, so
    /// each call works only from the operator id and list it receives, and no state carries over
    /// from one call to the next.
    /// </summary>
    public class RptSalesDayAnalysisBrandGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Appends 31, 62 or 93 columns depending on the operator's rights. With none of 零售价, 档期价格
        /// or 成本价, only the qty group is added (31). 档期价格 alone adds qty and amt (62). 成本价 alone
        /// adds qty and prof (62). 零售价, or 档期价格 together with 成本价, adds all three groups (93). cols
        /// must be non-null, because Add is called on it directly. Entries are appended after
        /// whatever the base call leaves, without looking for fields already present.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base processing runs before anything is appended, so the day columns added below
            // are not yet in the list while it runs. Moving this call below the Add calls would
            // hand the new columns to the base logic as well.
            base.DealColumnsWithOperRights(operId, cols);

            // A new service instance is created on every call and used only for the single rights
            // lookup below. Nothing is cached on the controller.
            OperGrantService opergrantService = new OperGrantService();

            // colGrant is queried up to three times below with Contains, so it must be non-null; a
            // null result would throw at the first Contains call. Because the rights are read once
            // here, the amt and prof decisions are both taken from the same result.
            var colGrant = opergrantService.GetPriceRights(operId);

            // The qty group is added for every operator, regardless of price rights. Day n gets
            // field qty_n, title n followed by the group's fixed suffix, and orderIndex n + 1. For
            // example, day 1 is at 2 and day 31 at 32, and this method never assigns orderIndex 1.
            // Widths vary between 90 and 120 with no rule tied to the day number, so a width
            // change has to be made line by line.
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_1", title = "1日销售量", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 2, operId = "", });
            // sortable, hidden, checkbox and isPrint are strings holding "0" or "1", not booleans.
            // Every day column here is set to not sortable, not hidden, not a checkbox and
            // printable. editor and styler are empty strings throughout.
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_2", title = "2日销售量", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 3, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_3", title = "3日销售量", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 4, operId = "", });
            // formatter is "amount" on the quantity columns as well as on the amt and prof
            // columns, so all three groups name the same formatter. align "right" and halign
            // "center" are likewise identical on every column.
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_4", title = "4日销售量", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_5", title = "5日销售量", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_6", title = "6日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "", });
            // Each appended column carries an empty operId and the fixed flag
            // "RptSalesDayAnalysisBrand". The rows added here are therefore not stamped with the
            // operator passed in; the operator only decides which groups get appended.
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_7", title = "7日销售量", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_8", title = "8日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_9", title = "9日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "", });
            // From day 10 onward, the field and the title take a two-digit day number. Here that
            // gives qty_10, with orderIndex 10 + 1 = 11.
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_10", title = "10日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_11", title = "11日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_12", title = "12日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_13", title = "13日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_14", title = "14日销售量", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_15", title = "15日销售量", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "", });
            // Worked example: qty_16 sits at orderIndex 17 with width 100. Its amt_16 counterpart
            // below uses the same 17 and the same 100, because the amt lines repeat the qty lines'
            // widths and indexes day for day.
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_16", title = "16日销售量", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_17", title = "17日销售量", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_18", title = "18日销售量", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_19", title = "19日销售量", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_20", title = "20日销售量", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "", });
            // Day 21 follows the same n + 1 rule, giving orderIndex 22. The width of 110 is set on
            // this line alone and is not derived from any neighbour.
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_21", title = "21日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 22, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_22", title = "22日销售量", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 23, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_23", title = "23日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_24", title = "24日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 25, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_25", title = "25日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 26, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_26", title = "26日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 27, operId = "", });
            // qty_27 has orderIndex 28 and width 110. Any edit to a day's width or index here
            // should be matched on the amt line for the same day if the two groups are to stay
            // aligned.
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_27", title = "27日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 28, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_28", title = "28日销售量", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 29, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_29", title = "29日销售量", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 30, operId = "", });
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_30", title = "30日销售量", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 31, operId = "", });
            // Day 31 is added unconditionally, independent of any month or date, so the qty group
            // always has exactly 31 entries, from qty_1 to qty_31. The list now holds the base
            // result plus these 31 columns.
            cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "qty_31", title = "31日销售量", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 32, operId = "", });

            // showAll is true when the rights contain 零售价. That single right unlocks both the amt
            // and prof groups, while 档期价格 and 成本价 each unlock only one. Trace: rights containing
            // only 成本价 give showAll false, so the amt test below fails and the prof test passes,
            // for 62 columns in total.
            bool showAll = colGrant.Contains(PriceGrantType.零售价);
            // The amt group needs 零售价 (via showAll) or 档期价格. Without either, the block is skipped
            // and no amt_n field appears in cols.
            if (showAll || colGrant.Contains(PriceGrantType.档期价格)) {
                // Each amt_n line repeats the width and orderIndex of qty_n, so amt_1 also takes
                // orderIndex 2 and amt_31 takes 32. The qty and amt groups therefore share indexes
                // 2 to 32. Where a consumer orders by orderIndex, the relative position of qty_n
                // and amt_n depends on how it treats equal values.
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_1", title = "1日售额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 2, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_2", title = "2日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 3, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_3", title = "3日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 4, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_4", title = "4日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_5", title = "5日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_6", title = "6日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_7", title = "7日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_8", title = "8日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_9", title = "9日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10, operId = "", });
                // amt_10 has orderIndex 11 and width 110, the same as qty_10. The title uses the
                // amt group's own suffix after the day number.
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_10", title = "10日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_11", title = "11日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_12", title = "12日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 13, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_13", title = "13日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 14, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_14", title = "14日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_15", title = "15日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_16", title = "16日售额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 17, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_17", title = "17日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 18, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_18", title = "18日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 19, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_19", title = "19日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 20, operId = "", });
                // amt_20 has orderIndex 21 and width 90, mirroring qty_20. The whole amt block
                // appends 31 entries in day order, so insertion order matches ascending day.
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_20", title = "20日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_21", title = "21日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 22, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_22", title = "22日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 23, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_23", title = "23日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 24, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_24", title = "24日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 25, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_25", title = "25日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 26, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_26", title = "26日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 27, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_27", title = "27日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 28, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_28", title = "28日售额", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 29, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_29", title = "29日售额", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 30, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_30", title = "30日售额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 31, operId = "", });
                // This is the last amt entry. When this branch runs, the method has appended 62
                // columns by this point; otherwise it has appended 31.
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "amt_31", title = "31日售额", width = 100, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 32, operId = "", });
            }
            // The prof group needs 零售价 (via showAll) or 成本价. It is tested independently of the amt
            // branch, so either group, both or neither may follow the qty group.
            if (showAll || colGrant.Contains(PriceGrantType.成本价))
            {
                // Profit columns take orderIndex n + 32, so prof_1 is at 33 and prof_31 at 63. The
                // whole group therefore comes after the qty and amt indexes in any ascending
                // order. Their widths do not follow the qty/amt pattern: prof_1 is 120, while
                // qty_1 and amt_1 are 100.
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_1", title = "1日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 33, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_2", title = "2日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 34, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_3", title = "3日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 35, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_4", title = "4日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 36, operId = "", });
                // prof_5 gives 5 + 32 = 37, with width 110. qty_5 and amt_5 are 90 wide, which
                // shows the prof widths are set independently.
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_5", title = "5日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 37, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_6", title = "6日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 38, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_7", title = "7日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 39, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_8", title = "8日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 40, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_9", title = "9日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 41, operId = "", });
                // Worked example: day 10 maps to 10 + 32 = 42. Together with qty_10 and amt_10 at
                // 11, the same day spans two separate index ranges in the grid.
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_10", title = "10日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 42, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_11", title = "11日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 43, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_12", title = "12日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 44, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_13", title = "13日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 45, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_14", title = "14日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 46, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_15", title = "15日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 47, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_16", title = "16日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 48, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_17", title = "17日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 49, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_18", title = "18日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 50, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_19", title = "19日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 51, operId = "", });
                // prof_20 sits at 20 + 32 = 52 with width 110. Indexes in this block rise by one
                // per line with no gaps, from 33 to 63.
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_20", title = "20日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 52, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_21", title = "21日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 53, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_22", title = "22日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 54, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_23", title = "23日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 55, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_24", title = "24日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 56, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_25", title = "25日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 57, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_26", title = "26日毛利", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 58, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_27", title = "27日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 59, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_28", title = "28日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 60, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_29", title = "29日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 61, operId = "", });
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_30", title = "30日毛利", width = 90, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 62, operId = "", });
                // This is the last prof entry, at 31 + 32 = 63, the highest orderIndex this method
                // assigns. With all three groups present, the list now holds the base result plus
                // 93 day columns.
                cols.Add(new t_sys_grid_column_setting() { flag = "RptSalesDayAnalysisBrand", field = "prof_31", title = "31日毛利", width = 110, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 63, operId = "", });
            }
        }
    }
}
