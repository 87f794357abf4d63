/*
 * Plain data holder: two numeric ids, begin and end time strings, and a day count.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Bas
{
    class ClassTime
    {
        public Decimal flow_no { get; set; }
        public Decimal flow_id { get; set; }
        public string begin_time { get; set; }
        public string end_time { get; set; }
        public int class_days { get; set; }
    }
}
