using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// A row of the direct-delivery report by class: the DO and DI quantities and amounts of a class.
    /// </summary>
    public class RptDirectDeliveryQueryClassDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string d_branch_no { get; set; }

        public string d_branch_name { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public decimal? mo_qty { get; set; }

        public decimal? mi_qty { get; set; }

        public decimal? mo_amt { get; set; }

        public decimal? mi_amt { get; set; }

        public decimal? tax_amt { get; set; }

        public decimal? notax_mo_amt { get; set; }

        public decimal? notax_mi_amt { get; set; }
    }
}
