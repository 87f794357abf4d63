using System;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// A node of a code tree offered for picking (item class, counter type, promotion rule ...):
    /// its code, the text shown and the code of its parent ("" for a root).
    /// </summary>
    public class ItemClassDTO
    {
        public string id { get; set; }

        public string name { get; set; }

        public string pid { get; set; }
    }
}
