using System;

namespace EVMETOR.ESHOP5.Common.Attributes
{
    /// <summary>
    /// Precision and scale of a decimal property (as decimal(16,4) in the database). A
    /// property-based export writes the value rounded to that scale.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrecisionAttribute : Attribute
    {
        public PrecisionAttribute(byte precision, byte scale)
        {
            Precision = precision;
            Scale = scale;
        }

        public byte Precision { get; private set; }

        public byte Scale { get; private set; }
    }
}
