/*
 * A response that extends ApiResponse with one extra string value, webServerPosVer, stored exactly
 * as given.
 */
namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class WebPosResponse : ApiResponse
    {
        private string _webServerPosVer;
        public string webServerPosVer
        {
            get
            {
                return this._webServerPosVer;
            }
            set
            {
                this._webServerPosVer = value;
            }
        }
    }
}
