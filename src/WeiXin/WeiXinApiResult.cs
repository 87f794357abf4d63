/*
 * Holds an error code, error message and untyped payload for replies.
 */
namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class WeiXinApiResult
    {
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
        public object data { get; set; } 
    }
}
