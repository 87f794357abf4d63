/*
 * Holds one row returned by pr_kbItem_searchData; SqlQuery fills it by matching result column
 * names to these property names, and CreateDetail copies it into a sheet detail.
 */
namespace EVMETOR.ESHOP5.Application.Fim
{
    public class KBGuideItemDTO
    {
        public decimal row_id { get; set; }
        public string voucher_no { get; set; }
        public string supcust_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string supcust_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public decimal? old_price { get; set; }
        public decimal? new_price { get; set; }
        /// <summary>
        /// CreateDetail recomputes this value from old_price and new_price instead of copying it.
        /// </summary>
        public decimal? price_balance { get; set; }
        public decimal? kb_qty { get; set; }
        public decimal? kb_amt { get; set; }
        public bool ck { get; set; }
    }
}
