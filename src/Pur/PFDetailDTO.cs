using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 供应商进价调整单 (PF) 明细: an item's purchase price before and after the adjustment, its sale
    /// price before it and the special sale price of the promotion made on approval.
    /// </summary>
    public class PFDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>原进价</summary>
        public decimal? old_price { get; set; }
        /// <summary>新进价</summary>
        public decimal? new_price { get; set; }
        /// <summary>原售价</summary>
        public decimal? old_saleprice { get; set; }
        /// <summary>特价</summary>
        public decimal? spec_saleprice { get; set; }
    }
}
