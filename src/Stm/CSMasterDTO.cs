using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The head of a combine/split sheet (CS, t_im_comb_split_master): the branch, the whole item and batch that is combined from or split into its parts, its quantity and price.
    /// </summary>
    public class CSMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string db_no { get; set; }

        public string item_no { get; set; }

        public string item_barcode { get; set; }

        public decimal? qty { get; set; }

        public decimal? price { get; set; }

        public DateTime? produce_date { get; set; }

        public DateTime? valid_date { get; set; }

        public string stock_type { get; set; }

        public string confirmFlag { get; set; }
    }
}
