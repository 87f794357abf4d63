namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// One cashier's takings in the period, for the home page's ranking.
    /// </summary>
    public class PosOperateDTO
    {
        public string oper_id { get; set; }

        public string oper_name { get; set; }

        public decimal sale_amt { get; set; }

        /// <summary>Number of receipts (distinct flow_no).</summary>
        public int bill_count { get; set; }
    }
}
