using System;
using System.Collections.Generic;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// A row of a report. rn is the row's number in the sorted result (ROW_NUMBER, bigint);
    /// level marks the rows the report adds itself: 0 for the totals row, 1 for a group subtotal.
    /// </summary>
    public class BaseReportDTO
    {
        public long? rn { get; set; }

        public int? level { get; set; }
    }

    /// <summary>
    /// The totals of a report: the row count, the totals row (built with the report, so its
    /// columns can be set at once) and the time the totals were taken. That time is handed back
    /// into Query and Export, so the pages stop at the same instant as the totals.
    /// </summary>
    public class ReportSumDTO<T> where T : new()
    {
        public ReportSumDTO()
        {
            row = new T();
        }

        public int total { get; set; }

        public T row { get; set; }

        public DateTime? time { get; set; }
    }

    /// <summary>
    /// The totals of a report whose columns are known only when it runs: the row count, the
    /// totals by column name, the totals as the table they were read into, and the time taken.
    /// </summary>
    public class ReportDynamicSumDTO
    {
        public ReportDynamicSumDTO()
        {
            row = new Dictionary<string, object>();
        }

        public int total { get; set; }

        public Dictionary<string, object> row { get; set; }

        public DataTable dt { get; set; }

        public DateTime? time { get; set; }
    }
}
