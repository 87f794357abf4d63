using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Calls to outside HTTP services.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// POSTs the parameters as an application/x-www-form-urlencoded UTF-8 form and returns the
        /// reply body. A null value is sent as an empty field. Network errors are thrown.
        /// </summary>
        public static string Post(string url, Dictionary<string, object> param)
        {
            var form = string.Join("&", (param ?? new Dictionary<string, object>())
                .Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(SIConverter.TryStr(p.Value))));
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, "POST", form);
            }
        }
    }
}
