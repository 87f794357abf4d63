/*
 * Gathers dashboard summary figures in one object: counts and amounts for customers, sales, cost,
 * member payments and stock; top lists of brands, salesmen and items; nested chart objects; two
 * flags; and logo details.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class DayDataDTO
    {
        public int CustomerCount { get; set; }
        public decimal CustomerAmount { get; set; }
        public decimal SaleAmount { get; set; }
        public decimal CostAmount { get; set; }
        public decimal MemberPayAmount { get; set; }
        public int NewMemberAmount { get; set; }
        public int StockErrorCount { get; set; }

        public List<BrandDto> TopBrand { get; set; }
        public List<SalesManDto> TopSalesMan { get; set; }
        public List<ItemDto> TopItem { get; set; }
        public BranchChartDto TopBranch { get; set; }
        public TimeSaleDTO TimeSale { get; set; }
        public MonthSaleDto MonthSale { get; set; }

        public AreaSaleDto AreaSale { get; set; }

        /// <summary>
        /// Both flags default to false, so IsLogin and IsAuthorize read false unless the producer
        /// sets them.
        /// </summary>
        public bool IsLogin { get; set; }

        public bool IsAuthorize { get; set; }

        public string LogoImgPath { get; set; }

        public string LogoName { get; set; }

        public decimal StockAmt { get; set; }
    }


}
