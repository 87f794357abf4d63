using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Empty type with no base class and no members of its own.
    /// </summary>
    public class CPOrderDTO
    {
        /// <summary>付款单号 (the footer row carries 合计)</summary>
        public string sheet_no { get; set; }

        public decimal? sheet_amt { get; set; }
    }
}
