using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Maps one column of an imported file (source, e.g. "C0") to the detail field it fills
    /// (dest, e.g. "item_no").
    /// </summary>
    [Serializable]
    public class ImportColumnMap
    {
        /// <summary>文件列</summary>
        public string source { get; set; }

        /// <summary>目标字段</summary>
        public string dest { get; set; }
    }
}
