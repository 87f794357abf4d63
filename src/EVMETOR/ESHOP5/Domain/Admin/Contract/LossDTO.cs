namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// A home-page warning: an item sold below cost in the period.
    /// </summary>
    public class LossDTO
    {
        public string item_no { get; set; }

        public string item_name { get; set; }

        public decimal sale_qty { get; set; }

        public decimal sale_amt { get; set; }

        public decimal cost_amt { get; set; }

        /// <summary>cost_amt - sale_amt, the amount lost.</summary>
        public decimal loss_amt { get; set; }
    }
}
