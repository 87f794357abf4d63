using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// One column of a client grid, with the same fields as a t_sys_grid_column_setting row.
    /// Reports with columns made at run time (one per branch ...) build these themselves.
    /// </summary>
    [Serializable]
    public class GridColumnDTO
    {
        public string flag { get; set; }
        public string field { get; set; }
        public string title { get; set; }
        public int? width { get; set; }
        public string align { get; set; }
        public string halign { get; set; }
        public int? orderIndex { get; set; }
        public string formatter { get; set; }
        public string editor { get; set; }
        public bool editable { get; set; }
        public bool? sortable { get; set; }
        public bool? hidden { get; set; }
        public bool checkbox { get; set; }
        public string styler { get; set; }
        public string isPrint { get; set; }

        /// <summary>"1" when the column belongs to one branch</summary>
        public string isbranch { get; set; }

        /// <summary>机构类别编码</summary>
        public string branch_clsNo { get; set; }
    }
}
