using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One line of a branch payment sheet, tied to a sales shift by flow_no. The fields match
    /// FSDetailDTO, so a change to one usually belongs in the other too.
    /// </summary>
    public class FBDetailDTO:BaseSheetDetailDTO
    {

        /// <summary>
        /// 销售交班单号
        /// </summary>
        public string flow_no { set; get; }

        /// <summary>
        /// 券号
        /// </summary>
        public string giftcert_no { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal preferential_amt { get; set; }

        /// <summary>
        /// 分成类型
        /// </summary>
        public string share_type { get; set; }

        /// <summary>
        /// 分成比例
        /// </summary>
        public decimal share_rate { get; set; }

        /// <summary>
        /// 分成金额
        /// </summary>
        public decimal share_amt { get; set; }

        /// <summary>
        /// CHR选定标志
        /// </summary>
        public string chr_selected { get; set; }
    }
}
