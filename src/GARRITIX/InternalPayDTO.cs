namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 来往欠款 of a store the centre delivers to: what it still owes in the internal flow (fm_amt), its credit limit
    /// (pi_limited) and what of it is left (ys_amt), and what it owed for the previous delivery (last_amt of sheet_no).
    /// </summary>
    public class InternalPayDTO
    {
        public decimal? last_amt { get; set; }

        public decimal? pi_limited { get; set; }

        public decimal? fm_amt { get; set; }

        public decimal? ys_amt { get; set; }

        public string branch_no { get; set; }

        public string sheet_no { get; set; }

        public string curr_trade_type { get; set; }
    }
}
