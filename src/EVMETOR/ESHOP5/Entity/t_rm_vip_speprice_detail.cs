/*
 * Maps one price line per sheet_no and item_no pair, so an item appears at most once per sheet.
 * Each line holds sale_price, Size2 and vip_sheet_qty.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_vip_speprice_detail
    {
        [Key, Column(Order = 0)]
        public string sheet_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_no { get; set; }
        public decimal? sale_price { get; set; }
        public string Size2 { get; set; }
        public decimal? vip_sheet_qty { get; set; }
    }
}
