using System;

namespace EVMETOR.ESHOP5.Common.Attributes
{
    /// <summary>
    /// Chinese caption of a property; a property-based export uses it as the column header.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DesCnAttribute : Attribute
    {
        public DesCnAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}
