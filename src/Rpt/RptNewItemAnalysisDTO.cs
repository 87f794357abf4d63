/*
 * Holds one row of the new-item sales analysis report: branch, item, category, brand and supplier
 * codes with their names, the added_time and added_days values, and nullable sales quantity,
 * amount, profit and profit rate figures. Of these, the totals query sums only sale_num, sale_amt
 * and profit_amt.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptNewItemAnalysisDTO:BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string supcust_no { get; set; }
        public string supcust_name { get; set; }
        public DateTime? added_time { get; set; }
        public int? added_days { get; set; }
        public decimal? sale_num { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? profit_rate { get; set; }

    }
}
