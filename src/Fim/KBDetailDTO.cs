namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Detail line of a compensation sheet. Adds the old and new prices, their difference and the
    /// compensable quantity and amount; all of these may be null.
    /// </summary>
    public class KBDetailDTO : EVMETOR.ESHOP5.Application.Core.BaseBusinessDetailDTO
    {
        /// <summary>
        /// 原价
        /// </summary>
        public decimal? old_price { get; set; }
        /// <summary>
        /// 改后价
        /// </summary>
        public decimal? new_price { get; set; }
        /// <summary>
        /// 差价
        /// </summary>
        public decimal? price_balance { get; set; }
        /// <summary>
        /// 可退补数量
        /// </summary>
        public decimal? kb_qty { get; set; }
        /// <summary>
        /// 可退补金额
        /// </summary>
        public decimal? kb_amt { get; set; }
    }
}
