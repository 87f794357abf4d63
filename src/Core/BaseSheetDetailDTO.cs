using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// One line of a sheet as the client sees it. flow_id is the stored line's key (0 for a line
    /// not yet saved) and the default sort of the lines; row_id is the line's position on the sheet.
    /// </summary>
    [Serializable]
    public class BaseSheetDetailDTO : BaseEntityDTO
    {
        /// <summary>流水号</summary>
        public decimal flow_id { get; set; }

        /// <summary>行号</summary>
        public decimal? row_id { get; set; }

        /// <summary>单据号</summary>
        public string sheet_no { get; set; }
    }
}
