namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// A store with its supplying branch (apply_branch_no) and trade type, for the internal debt of a delivery.
    /// </summary>
    public class InternalPayBranch
    {
        public string apply_branch_name { get; set; }

        public string apply_branch_no { get; set; }

        public string branch_clsno { get; set; }

        public string curr_trade_type { get; set; }

        public string id { get; set; }

        public string man { get; set; }

        public string name { get; set; }

        public string tel { get; set; }
    }
}
