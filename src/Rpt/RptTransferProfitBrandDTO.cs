/*
 * Defines the row shape for the brand-level profit report: brand code and name, quantity, cost,
 * sale amount and profit, matching the outer query's column aliases.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{ 
    /// <summary>
    /// 调拨商品毛利统计（商品按品牌查）DetailDTO类
    /// </summary>
    public class RptTransferProfitBrandDTO : BaseReportDTO
    {
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? source_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }

    }
}
