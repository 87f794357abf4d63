using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One branch area of the area sales summary: its net sales (so_amt) over the date range.
    /// </summary>
    public class RptAreaSaleQuerySumDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_clsno { get; set; }

        public string branch_clsname { get; set; }

        public decimal? so_amt { get; set; }
    }
}

