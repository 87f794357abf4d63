/*
 * Pairs an item code with a special sale price and has no logic of its own.
 */
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Scale
{
    /// <summary>
    /// 商品折扣组Model
    /// </summary>
    public class DMPriceModel
    {
        public string item_no { get; set; }

        /// <summary>
        /// Non-nullable, so it reads 0 until set.
        /// </summary>
        public decimal spec_saleprice { get; set; }
    }


}
