/*
 * Partial report row type for the luggage detail query, adding item_clsno_tree and branch_tree
 * strings to what BaseReportDTO carries.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 门店行李查询明细表:Entity:RptLuggageQueryDetailDTO,table:无
    /// </summary>
    public partial class RptLuggageQueryDetailDTO : BaseReportDTO
    {
        #region Model
        public string item_clsno_tree { get; set; }
        public string branch_tree { get; set; }

      
        #endregion
    }
}
