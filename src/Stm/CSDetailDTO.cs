using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A part of a combine/split sheet (t_im_comb_split_detail): the part item, its quantity, price and amount.
    /// </summary>
    public class CSDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? amount { get; set; }

        public string item_clsno { get; set; }

        public string item_brand { get; set; }

        public string item_sup_flag { get; set; }

        public DateTime? produce_date { get; set; }

        public DateTime? valid_date { get; set; }

        public decimal? valid_days { get; set; }
    }
}
