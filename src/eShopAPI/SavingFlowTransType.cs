/*
 * Codes for stored-value flow transactions. Each member has a Chinese Description attribute that
 * can be read through reflection. Values 0 to 4 are store operations, and 5 to 7 are the mall
 * sale, top-up and top-up refund.
 */
using System.ComponentModel;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public enum SavingFlowTransType : byte
    {
        [Description("销售付款")]
        SaleDeduct = 0,
        [Description("充值")]
        Saving = 1,
        [Description("销售退货")]
        SaleReturn = 2,
        [Description("退储值")]
        SavingReturn = 3,
        [Description("导入储值")]
        SavingImport = 4,

        [Description("微商店消费")]
        WechatMallSale=5,
        [Description("微商店充值")]
        WechatMallSaving=6,
        [Description("微商店充值退款")]
        WechatMallSavingReturn=7
    }
}
