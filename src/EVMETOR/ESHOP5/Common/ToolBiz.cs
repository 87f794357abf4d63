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

        /// <summary>The larger of the two values, a missing value counting as the type's default (0).</summary>
        public static T GetMax<T>(T? first, T? second) where T : struct, IComparable<T>
        {
            return GetMax(first.GetValueOrDefault(), second.GetValueOrDefault());
        }
    }
}
