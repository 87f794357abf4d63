/*
 * A response whose only added payload is the string Base64Data, holding data in Base64 form.
 */
namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class ZlibDownloadResponse : ApiResponse
    {
        string _Base64Data;
        public string Base64Data
        {
            get { return this._Base64Data; }
            set { this._Base64Data = value; }
        }
    }
}
