namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// The stock of an item at one stock location.
    /// </summary>
    public class BranchStock
    {
        /// <summary>The stock location (branch or warehouse).</summary>
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        /// <summary>The branch the location belongs to (the first four characters of branch_no).</summary>
        public string dept_id { get; set; }

        public decimal? stock_qty { get; set; }
    }
}
