/*
 * Names response payload formats by the fixed codes 0, 1, 2 and 8.
 */
using System.Net.Http;
using System.Web;


namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public enum ReponseDataType:byte
    {
        ZlibBase64Common = 0,
        ZlibBytes = 1,
        ZlibOctetStream = 2,
        ZlibLL = 8
    }
}
