using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// A row of the item-number export of a sheet: the item and its quantity.
    /// </summary>
    [Serializable]
    public class ExportItemNoDTO
    {
        /// <summary>商品编码</summary>
        public string item_no { get; set; }

        /// <summary>数量</summary>
        public decimal? real_qty { get; set; }
    }
}
