using System;
using System.Globalization;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// The Chinese lunar date of a day (1901-02-19 to 2101-01-28), for members whose birthday is
    /// kept in the lunar calendar. A leap month has the number of the month it repeats.
    /// </summary>
    public class ChineseCalendar
    {
        private static readonly ChineseLunisolarCalendar Lunar = new ChineseLunisolarCalendar();

        public ChineseCalendar(DateTime date)
        {
            var day = date.Date;
            var year = Lunar.GetYear(day);
            var month = Lunar.GetMonth(day);
            var leapMonth = Lunar.GetLeapMonth(year);
            ChineseYear = year;
            ChineseMonth = leapMonth > 0 && month >= leapMonth ? month - 1 : month;
            ChineseDay = Lunar.GetDayOfMonth(day);
        }

        public int ChineseYear { get; private set; }

        public int ChineseMonth { get; private set; }

        public int ChineseDay { get; private set; }
    }
}
