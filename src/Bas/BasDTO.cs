using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class AreaSaleDto
    {
    }
    public class BranchInfoDTO
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
    public class BranchSetDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string has_set { get; set; }
    }
    public class BranchSettingDTO : Core.BaseReportDTO
    {
    }
    public class BranchSettingItemDto
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public string sale_flag { get; set; }
        public decimal stock_qty { get; set; }
    }
    public class ItemTVBaseDTO
    {
        public string item_name { get; set; }
        public string item_no { get; set; }
        public string item_rem { get; set; }
        public string item_size { get; set; }
        public string item_subno { get; set; }
        public decimal? price { get; set; }
        public decimal? stock_qty { get; set; }
        public string unit_no { get; set; }
    }
    public class MonthSaleDto
    {
        public List<decimal> SaleAmount { get; set; }
        public List<string> SaleTime { get; set; }
    }
    public class RptAItemSaleQueryDTO : Core.BaseReportDTO
    {
    }
    public class RptBranchItemQueryDTO : Core.BaseReportDTO
    {
    }
    public class RptItemQueryDTO : Core.BaseReportDTO
    {
    }
    public class RptPriceChangeQueryDTO : Core.BaseReportDTO
    {
    }
    /// <summary>
    /// An item's supplier at a branch (t_pc_branch_price), for self-purchase settings.
    /// </summary>
    public class SelfpurchaseInfoDTO
    {
        public string branch_no { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public decimal? sup_rate { get; set; }
    }
}
