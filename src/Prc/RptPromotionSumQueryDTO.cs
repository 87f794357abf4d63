using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// One item sold under one promotion plan at one branch: the quantity and amount sold (returns
    /// counted off), the amount given away by the plan (pre_amt) and the value of the gifts
    /// (send_amt), at the item's reference sale price.
    /// </summary>
    public class RptPromotionSumQueryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string plan_no { get; set; }
        public string plan_name { get; set; }
        public string rule_no { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string supcust_no { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_qnty { get; set; }
        public decimal? sale_money { get; set; }
        public decimal? pre_amt { get; set; }
        public decimal? send_amt { get; set; }
    }
}
