using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Row in the item pick list. The decimal fields go through EvmetorDecimalConverter so their
    /// JSON matches other amounts; item_no and item_subno are kept as plain strings.
    /// </summary>
    public class MBItemSelectDTO
    {
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string unit_no { get; set; }
        public string sup_name { get; set; }
        public string item_size { get; set; }
        public string item_rem { get; set; }
        /// <summary>
        ///零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        /// <summary>
        /// Amount column for the pick. Like the other decimals here, it may be null.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }

        /// <summary>
        /// Stock on hand as shown at pick time. Nullable, and serialized through the same
        /// converter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// Spec is numeric here, unlike the text item_size.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? spec { get; set; }

    }
}
