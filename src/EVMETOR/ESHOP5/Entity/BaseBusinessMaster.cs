using System;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Columns every business (stock-moving) sheet head row has.
    /// </summary>
    public class BaseBusinessMaster : BaseSheetMaster
    {
        public string branch_flag { get; set; }
        public string branch_no { get; set; }
        public string confirm_man { get; set; }
        public string memo { get; set; }
        public string trans_no { get; set; }
        public DateTime? work_date { get; set; }
        public decimal? sheet_amt { get; set; }
    }
}
