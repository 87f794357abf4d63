using System;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// The envelope posted to the licence server.
    /// </summary>
    public class Request<T>
    {
        public string Version { get; set; }
        public T Data { get; set; }
    }

    /// <summary>
    /// The licence server's answer; Code 0 is success.
    /// </summary>
    public class Response<T>
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string Version { get; set; }
        public T Data { get; set; }
    }

    /// <summary>
    /// The encrypted request text.
    /// </summary>
    public class Default
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// The encrypted answer text and its RSA signature.
    /// </summary>
    public class DataContent
    {
        public string Content { get; set; }
        public string Sign { get; set; }
    }

    public class LicHelperException : Exception
    {
        public LicHelperException(string message) : base(message)
        {
        }

        public LicHelperException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
