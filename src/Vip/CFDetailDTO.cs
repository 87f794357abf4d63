/*
 * One item line of a CF sheet: item, sale price, begin and end dates, comments, old amount and
 * quantity, num1 and num2. CFDetailsDTOComparer treats two lines with the same item_no as one
 * line.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CFDetailDTO : BaseSheetDetailDTO
    {
        public DateTime? begin_date { get; set; }
        public string comments { get; set; }
        public DateTime? end_date { get; set; }
        public string item_name { get; set; }
        public string item_no { get; set; }
        public decimal? num1 { get; set; }
        public decimal? num2 { get; set; }
        public decimal? old_amt { get; set; }
        public decimal? old_qty { get; set; }
        public decimal? sale_price { get; set; }
    }
}
