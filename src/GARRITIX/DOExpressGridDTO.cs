/*
 * Holds one grid row of an express record as plain settable properties with no logic, on top of
 * whatever BaseItemDTO supplies.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 退换快递单据表GridItemDTO
    /// </summary>
    public class DOExpressGridDTO : BaseItemDTO
    {
        /// <summary>
        /// 内码
        /// </summary>
        public long Id { get; set; }
        //// <summary>
        /// Sheet编号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// These strings are not validated here and may be null.
        /// </summary>
        public string express_name { get; set; }
        public string express_no { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// Nullable, so a row may have no operation date.
        /// </summary>
        public DateTime? Oper_date { get; set; }

    }
}
