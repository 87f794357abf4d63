using System;

namespace EVMETOR.ESHOP5.Domain.Core.Attributes
{
    /// <summary>
    /// Chinese name of a report row class or of one of its columns, as the phone pages show it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class JsonCnNameAttribute : Attribute
    {
        public JsonCnNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
