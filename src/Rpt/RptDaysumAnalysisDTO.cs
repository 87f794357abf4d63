using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One item, branch and day of t_da_jxc_daysum: the columns of the daily summary plus the day.
    /// </summary>
    public class RptDaysumAnalysisDTO : RptDaysumAnalysisSumDTO
    {
        public string oper_date { get; set; }
    }
}

