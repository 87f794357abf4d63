/*
 * Row type for the two-character-class brand report, declared with auto-properties. Its property
 * names match the query's column aliases and the names used in the other declaration of this
 * class.
 */
using EVMETOR.ESHOP5.Application.Core;
using Evmetor.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Data.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptBrandSaleAnalysisBrandClassLDTO : BaseReportDTO
    {
		public string item_brand { get; set; }
        public string item_brandname { get; set; }
		public string item_clsno { get; set; }
		public string item_clsname { get; set; }
		public decimal? sale_qty { get; set; }
		public decimal? sale_amt { get; set; }
		public decimal? ret_qty { get; set; }
		public decimal? ret_amt { get; set; }
		public decimal? giv_qty { get; set; }
		public decimal? giv_amt { get; set; }
		public decimal? pre_amt { get; set; }
		public decimal? sum_qty { get; set; }
		public decimal? sum_amt { get; set; }
    }
}
