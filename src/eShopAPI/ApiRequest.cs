/*
 * Plain data holder for four string values, each stored in a private field and read or written
 * unchanged through a matching property.
 */
namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// Nothing validates or defaults these values, so any value never assigned stays null.
    /// </summary>
    public class ApiRequest
    {
        private string appName;
        private string pkv;
        private string tenantCode;
        private string sessionKey;
        public string AppName
        {
            get { return appName; }
            set { appName = value; }
        }
        public string PKV
        {
            get { return pkv; }
            set { pkv = value; }
        }
        public string TenantCode
        {
            get { return tenantCode; }
            set { tenantCode = value; }
        }
        public string SessionKey
        {
            get { return sessionKey; }
            set { sessionKey = value; }
        }
    }
}
