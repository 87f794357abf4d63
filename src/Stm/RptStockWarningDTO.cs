using System;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One item of one branch whose stock is below the lower limit of its stock target
    /// (t_im_stock_target): the stock, the limits and the quantity to buy to reach the upper limit.
    /// </summary>
    public class RptStockWarningDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string item_no { get; set; }

        public string item_subno { get; set; }

        public string item_name { get; set; }

        public string unit_no { get; set; }

        public string item_size { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string main_supcust { get; set; }

        public string sup_name { get; set; }

        public decimal? min_qty { get; set; }

        public decimal? max_qty { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? pur_qty { get; set; }
    }
}
