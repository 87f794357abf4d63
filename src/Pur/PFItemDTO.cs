using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>供应商进价调整单的商品: the item columns, with the sale price before the adjustment.</summary>
    public class PFItemDTO : BaseItemDTO
    {
        /// <summary>原售价</summary>
        public decimal? old_saleprice { get; set; }
    }
}
