/*
 * One loss sheet line that adds retail, supplier, box and shelf-life fields to the shared detail
 * base, with no logic.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A line of a loss sheet (t_im_sheet_detail).
    /// </summary>
    public class JODetailDTO : BaseBusinessDetailDTO
    {
        public decimal? sale_price { get; set; }

        public decimal? sale_total { get; set; }

        public decimal? avg_rate { get; set; }

        /// <summary>
        /// box_conn_qty is held as a string, unlike the decimal quantities and prices beside it.
        /// </summary>
        public string box_conn_qty { get; set; }

        public string product_area { get; set; }

        public string sup_no { get; set; }

        public string sup_name { get; set; }

        public DateTime? produce_date { get; set; }

        public DateTime? valid_date { get; set; }

        public decimal? valid_days { get; set; }
    }
}
