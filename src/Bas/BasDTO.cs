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
    public class PXDetailDTO : Core.BaseBusinessDetailDTO
    {
        public decimal? avg_rate { get; set; }
        public decimal? base_price { get; set; }
        public decimal? base_price1 { get; set; }
        public decimal? base_price2 { get; set; }
        public decimal? base_price3 { get; set; }
        public decimal? base_price4 { get; set; }
        public decimal? base_price5 { get; set; }
        public decimal? base_price6 { get; set; }
        public decimal? base_price7 { get; set; }
        public decimal? base_price8 { get; set; }
        public decimal? counter_price { get; set; }
        public decimal? lyrate { get; set; }
        public decimal? old_base_price { get; set; }
        public decimal? old_base_price1 { get; set; }
        public decimal? old_base_price2 { get; set; }
        public decimal? old_base_price3 { get; set; }
        public decimal? old_base_price4 { get; set; }
        public decimal? old_base_price5 { get; set; }
        public decimal? old_base_price6 { get; set; }
        public decimal? old_base_price7 { get; set; }
        public decimal? old_base_price8 { get; set; }
        public decimal? old_counter_price { get; set; }
        public decimal? old_lyrate { get; set; }
        public decimal? old_price { get; set; }
        public decimal? old_sale_min_price { get; set; }
        public decimal? old_sale_price { get; set; }
        public decimal? old_scheme_price { get; set; }
        public decimal? old_vip_price { get; set; }
        public decimal? old_vip_price2 { get; set; }
        public decimal? old_vip_price3 { get; set; }
        public decimal? old_vip_price4 { get; set; }
        public decimal? old_vip_price5 { get; set; }
        public decimal? price_amount_diff { get; set; }
        public decimal? sale_min_price { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_price_amount_diff { get; set; }
        public decimal? scheme_price { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? vip_price2 { get; set; }
        public decimal? vip_price3 { get; set; }
        public decimal? vip_price4 { get; set; }
        public decimal? vip_price5 { get; set; }
    }
    public class PXItemDTO
    {
    }
    public class PXMasterDTO : Core.BaseBusinessMasterDTO
    {
        public string branch_area { get; set; }
        public string branch_list { get; set; }
        public string branch_no { get; set; }
        public string price_list { get; set; }
        public DateTime? start_date { get; set; }
    }
    public class PXOrderDTO
    {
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
    public class SelfpurchaseInfoDTO
    {
        public string item_no { get; set; }
        public string supcust_no { get; set; }
    }
}
