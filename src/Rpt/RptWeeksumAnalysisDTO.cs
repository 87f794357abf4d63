using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One item, branch and week of t_da_jxc_week: the columns of the daily summary plus the week's date.
    /// </summary>
    public class RptWeeksumAnalysisDTO : RptDaysumAnalysisSumDTO
    {
        public DateTime? oper_date { get; set; }
    }
}

