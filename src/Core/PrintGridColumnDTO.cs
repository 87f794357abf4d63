using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// One column of a print template (temp_no) of a sheet page.
    /// </summary>
    [Serializable]
    public class PrintGridColumnDTO
    {
        public decimal temp_no { get; set; }
        public string field { get; set; }
        public string title { get; set; }
        public int? width { get; set; }
        public string align { get; set; }
        public string halign { get; set; }
        public string formatter { get; set; }
        public bool hidden { get; set; }
        public int? orderIndex { get; set; }
    }
}
