using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// The days on which a reserved-milk plan (t_rm_vip_reserve_milk_plan) delivers: every day from
    /// begin_date to end_date, in cycles of continuity_delivery_days delivery days followed by
    /// interval_days days without delivery (without those two, every day), less the weekdays the
    /// member excluded. A weekday is given as its number (1 Monday ... 7 Sunday, 0 also Sunday) or
    /// its English name.
    /// </summary>
    public class DeliveryCount
    {
        /// <summary>The delivery days counted by the last CountForDeliveryDate, in order.</summary>
        public List<DateTime> DeliveryDate { get; private set; }

        public DeliveryCount()
        {
            DeliveryDate = new List<DateTime>();
        }

        /// <summary>
        /// Counts the plan's delivery days. The delivery times of a day (deliveryTimes) do not change
        /// which days are delivery days. Returns this object, its DeliveryDate filled.
        /// </summary>
        public DeliveryCount CountForDeliveryDate(t_rm_vip_reserve_milk_plan plan, List<string> notDeliveryWeek, List<DateTime> deliveryTimes)
        {
            DeliveryDate = new List<DateTime>();
            if (plan == null || !plan.begin_date.HasValue || !plan.end_date.HasValue)
                return this;
            HashSet<DayOfWeek> excluded = new HashSet<DayOfWeek>((notDeliveryWeek ?? new List<string>())
                .Select(ParseWeekday).Where(d => d.HasValue).Select(d => d.Value));
            int deliver = plan.continuity_delivery_days.GetValueOrDefault() > 0 ? plan.continuity_delivery_days.Value : 1;
            int pause = plan.interval_days.GetValueOrDefault() > 0 ? plan.interval_days.Value : 0;
            int index = 0;
            for (DateTime day = plan.begin_date.Value.Date; day <= plan.end_date.Value.Date; day = day.AddDays(1), index++)
            {
                if (index % (deliver + pause) >= deliver) continue;
                if (excluded.Contains(day.DayOfWeek)) continue;
                DeliveryDate.Add(day);
            }
            return this;
        }

        private static DayOfWeek? ParseWeekday(string text)
        {
            text = (text ?? string.Empty).Trim();
            int number;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number >= 0 && number <= 7)
                return (DayOfWeek)(number % 7);
            DayOfWeek named;
            if (Enum.TryParse(text, true, out named))
                return named;
            return null;
        }
    }
}
