using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One item of the loss (JO) summary: quantity and amount lost over the period, with its retail price and value.
    /// </summary>
    public class RptBreakageQuerySumDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_subno { get; set; }

        public string item_size { get; set; }

        public string unit_no { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? sub_amt { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? sale_amount { get; set; }
    }
}
