using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class CHMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }
        public string d_branch_no { get; set; }
        public string order_man { get; set; }
        public string sup_no { get; set; }
        public string voucher_no { get; set; }
    }
    public class CHDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? avg_rate { get; set; }
        public string box_conn_qty { get; set; }
        public string place_name { get; set; }
        public string place_no { get; set; }
        public DateTime? produce_date { get; set; }
        public string product_area { get; set; }
        public decimal? sale_price { get; set; }
        public decimal? sale_total { get; set; }
        public DateTime? valid_date { get; set; }
        public int? valid_days { get; set; }
    }
    public class CHOrderDTO { }
    public class CHItemDTO : BaseItemDTO
    {
        public string box_conn_qty { get; set; }
        public string product_area { get; set; }
        public decimal? sale_price { get; set; }
    }
    /// <summary>复核对比: the review sheet with its lines against the sheet it reviews.</summary>
    public class CHContrastResponseDTO
    {
        public List<CHContrastDetailDTO> rows { get; set; }
        public CHMasterDTO master { get; set; }
    }

    /// <summary>
    /// One item of the contrast of a review sheet (CH) with the sheet it reviews: the quantity the sheet holds (orgi_qty),
    /// the quantity reviewed (real_qty), whether they differ (qty_err 1), and where the item is kept.
    /// </summary>
    public class CHContrastDetailDTO
    {
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_barcode { get; set; }
        public decimal? orgi_qty { get; set; }
        public decimal? real_qty { get; set; }
        public int qty_err { get; set; }
        public DateTime? produce_date { get; set; }
        public DateTime? valid_date { get; set; }
        public string unit_no { get; set; }
        public string item_size { get; set; }
        public string place_no { get; set; }
        public string place_name { get; set; }
    }
}
