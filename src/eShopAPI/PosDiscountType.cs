using System.Net.Http;
using System.Web;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// 商品促销计划类型
    /// </summary>
    public enum PosDiscountType : short
    {
        /// <summary>
        /// 无单品促销
        /// </summary>
        None = 0,
        /// <summary>
        /// 会员价
        /// </summary>
        MemberPrice = 1,
        /// <summary>
        /// 改价
        /// </summary>
        ChangePriceOne = 2,
        /// <summary>
        /// 折扣
        /// </summary>
        DiscountOne = 3,
        /// <summary>
        /// 整单折扣
        /// </summary>
        DiscountBill = 4,
        /// <summary>
        /// POS促销送
        /// </summary>
        PosPresent = 5,
        /// <summary>
        /// 计次
        /// </summary>
        TimeCard = 6,

        /// <summary>
        /// Values 7 to 19 are placeholders. They still count as defined, so Enum.IsDefined accepts
        /// them and Enum.GetValues lists them. The POS-side kinds end at 6, and the promotion-plan
        /// kinds start at 20. Check stored data before giving any placeholder a meaning.
        /// </summary>
        unused7 = 7,
        unused8 = 8,
        unused9 = 9,
        unused10 = 10,
        unused11 = 11,
        unused12 = 12,
        unused13 = 13,
        unused14 = 14,
        unused15 = 15,
        unused16 = 16,
        unused17 = 17,
        unused18 = 18,
        unused19 = 19,

        /// <summary>
        /// 商品促销特价
        /// </summary>
        PromotionsSpecPrice = 20,
        /// <summary>
        /// 商品促销特价折扣
        /// </summary>
        PromotionsSpecDiscount = 21,
        /// <summary>
        /// 按量促销特价
        /// </summary>
        PromotionsQntySpecPrice = 22,
        /// <summary>
        /// 按量促销特价折扣
        /// </summary>
        PromotionsQntySpecDiscount = 23,
        /// <summary>
        /// 商品均价促销
        /// </summary>
        PromotionsEvenPrice = 24,
        /// <summary>
        /// 购物送商品
        /// </summary>
        PromotionsAutoPresent = 25,
    }
}
