using System.Web;

namespace EVMETOR.ESHOP5.Infrastructure.Cache
{
    /// <summary>
    /// The application's cache (HttpRuntime.Cache), shared by all requests of the application.
    /// </summary>
    public class Cache : ICache
    {
        public void Add(string key, object value)
        {
            if (value == null)
            {
                Remove(key);
                return;
            }
            HttpRuntime.Cache.Insert(key, value);
        }

        public object Get(string key)
        {
            return HttpRuntime.Cache.Get(key);
        }

        public void Remove(string key)
        {
            HttpRuntime.Cache.Remove(key);
        }
    }
}
