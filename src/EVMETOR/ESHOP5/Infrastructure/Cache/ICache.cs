namespace EVMETOR.ESHOP5.Infrastructure.Cache
{
    /// <summary>
    /// Values kept between requests under a string key.
    /// </summary>
    public interface ICache
    {
        /// <summary>Stores the value under the key, replacing any earlier one.</summary>
        void Add(string key, object value);

        /// <summary>The value stored under the key, or null.</summary>
        object Get(string key);

        void Remove(string key);
    }
}
