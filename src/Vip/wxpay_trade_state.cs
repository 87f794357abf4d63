/*
 * Names payment trade states; with no explicit values, SUCCESS is 0 and PAYERROR is 7.
 */
using System.Net.Http;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public enum wxpay_trade_state
    {
        SUCCESS,
        REFUND,
        NOTPAY,
        CLOSED,
        REVOKED,
        USERPAYING,
        NOPAY,
        PAYERROR
    }

}
