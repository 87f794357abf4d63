using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Marks a sheet service whose grids show the item additional property columns
    /// (IsItemAdditionalProps), naming the grid and sheet flags those columns belong to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class BaseAdditionalAttribute : Attribute
    {
        public BaseAdditionalAttribute(params string[] flags)
        {
            Flags = flags ?? new string[0];
        }

        /// <summary>The grid and sheet flags, e.g. "KOGrid", "KOSheet".</summary>
        public string[] Flags { get; private set; }
    }
}
