using System;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Small business calculations.
    /// </summary>
    public static class ToolBiz
    {
        /// <summary>The larger of the two values.</summary>
        public static T GetMax<T>(T first, T second) where T : IComparable<T>
        {
            return first.CompareTo(second) >= 0 ? first : second;
        }
    }
}
