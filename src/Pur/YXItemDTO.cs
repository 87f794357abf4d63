/*
 * Carries item data for the order module, adding sale price, purchaser, packaging, class-name and
 * brand-name fields to the inherited item fields. Unlike the detail DTO, none of these properties
 * has a converter attribute, so Json.NET serializes them with its default handling.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

/// <summary>
/// 预定单
/// </summary>
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货单明细DTO
    /// </summary>
    public class YXItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }//销售价
        public string place_no { get; set; }//采购员
        public string place_name { get; set; }//采购员

        public int? package_ratio { get; set; }//包装率
        public decimal? purchase_spec { get; set; }//包装规格

        public string item_clsname { get; set; }
        public string item_brandname { get; set; }
    }
}
