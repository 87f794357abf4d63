/*
 * Covers several small helpers: WhereOR, which joins predicates with OR over an IQueryable, and
 * CollectionPropertySorter, which orders by named properties. It also checks ChineseCalendar's
 * lunar date conversion, BluetoothPrintHelper's two-column receipt lines, and the per-thread login
 * context kept by GlobalContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using Xunit;

namespace EVMETOR.ESHOP5.Tests.Common
{
    public class HelpersTests
    {
        private class Item
        {
            public string item_no { get; set; }
            public string item_brand { get; set; }
            public decimal qty { get; set; }
        }

        [Fact]
        public void WhereOR_keeps_rows_matching_any_predicate_and_sorter_orders_by_keys()
        {
            var items = new List<Item>
            {
                new Item { item_no = "1", item_brand = "AA", qty = 1 },
                new Item { item_no = "2", item_brand = "BB", qty = 5 },
                new Item { item_no = "3", item_brand = "CC", qty = 5 },
                new Item { item_no = "4", item_brand = "AB", qty = 2 },
            }.AsQueryable();
            var predicates = new List<Expression<Func<Item, bool>>>();
            // Each lambda captures its own loop variable, so the two predicates test "BB" and "AB"
            // separately. Items 1 ("AA") and 3 ("CC") match neither.
            foreach (var brand in "BB,AB".Split(','))
                predicates.Add(t => t.item_brand.Contains(brand));
            Assert.Equal(new[] { "2", "4" }, items.WhereOR(predicates.ToArray()).Select(i => i.item_no));

            // Keys apply in order. qty descending gives 5, 5, 2, 1, and the tie between items 2
            // and 3 at 5 is broken by item_no descending, which puts 3 before 2.
            var sorted = CollectionPropertySorter<Item>.GetOrderSource(items, new List<SortCondition>
            {
                new SortCondition("qty", ListSortDirection.Descending),
                new SortCondition("item_no", ListSortDirection.Descending)
            });
            Assert.Equal(new[] { "3", "2", "4", "1" }, sorted.Select(i => i.item_no));
        }

        [Fact]
        public void ChineseCalendar_gives_the_lunar_date_with_leap_months_numbered_as_the_month_they_repeat()
        {
            // Lunar new year 2024 falls on 10 Feb, so that day is day 1 of month 1 of lunar year
            // 2024.
            var newYear = new ChineseCalendar(new DateTime(2024, 2, 10));
            Assert.Equal(new[] { 2024, 1, 1 }, new[] { newYear.ChineseYear, newYear.ChineseMonth, newYear.ChineseDay });
            // 2023 has a leap second month (2023-03-22 .. 2023-04-19).
            var leap = new ChineseCalendar(new DateTime(2023, 4, 1));
            // The leap month reports the number 2 rather than 3, and its days count from its own
            // start: 22 Mar is day 1, so 1 Apr is day 11. The next month starts on 20 Apr, making
            // 1 May day 12 of month 3.
            Assert.Equal(new[] { 2, 11 }, new[] { leap.ChineseMonth, leap.ChineseDay });
            var after = new ChineseCalendar(new DateTime(2023, 5, 1));
            Assert.Equal(new[] { 3, 12 }, new[] { after.ChineseMonth, after.ChineseDay });
        }

        [Fact]
        public void Receipt_two_column_lines_fill_the_printer_width()
        {
            var p = new BluetoothPrintHelper();
            // GetTwoColumn returns UTF-8 bytes with the right text pushed to the end of a
            // 32-column line. That leaves 32 - 5 - 5 = 22 spaces, and the newline at the end of
            // the right text takes no column.
            var line = Encoding.UTF8.GetString(p.GetTwoColumn("合计:", "12.50\n"));
            // "合计" takes four columns and ":" one.
            Assert.Equal("合计:" + new string(' ', 32 - 5 - 5) + "12.50\n", line);
            // When the left text leaves no room (30 + 5 > 32), it gets its own line. The right
            // text is then right-aligned on the next line after 32 - 5 = 27 spaces.
            var wrapped = Encoding.UTF8.GetString(p.GetTwoColumn(new string('x', 30), "12.50"));
            Assert.Equal(new string('x', 30) + "\n" + new string(' ', 27) + "12.50", wrapped);
        }

        [Fact]
        public void Login_context_is_per_thread_without_an_http_request()
        {
            // With no HTTP request, the context is kept per thread, so a newly started thread
            // reads null.
            GlobalContext.Gvar = new GlobalVariable { OperId = "1001", LoginBranchNo = "0001", TradeType = "8" };
            GlobalVariable other = new GlobalVariable();
            var thread = new System.Threading.Thread(() => other = GlobalContext.Gvar);
            thread.Start();
            thread.Join();
            Assert.Null(other);
            Assert.Equal("0001", GlobalContext.Gvar.LoginBranchNo);
            Assert.False(GlobalContext.Gvar.IsDemo);
            // Setting null clears the context of this thread, so later tests on it start without a
            // login.
            GlobalContext.Gvar = null;
            Assert.Null(GlobalContext.Gvar);
        }
    }
}
