/*
 * One in/out sheet line that adds retail, classification, origin and date fields to the shared
 * detail base and holds values only.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A line of an in/out sheet (t_im_sheet_detail).
    /// </summary>
    public class IODetailDTO : BaseBusinessDetailDTO
    {
        public decimal? sale_price { get; set; }

        /// <summary>
        /// Nothing here ties sale_total to sale_price, so whatever fills the line sets both.
        /// </summary>
        public decimal? sale_total { get; set; }

        public decimal? avg_rate { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string product_area { get; set; }

        public DateTime? produce_date { get; set; }

        public DateTime? valid_date { get; set; }
    }
}
