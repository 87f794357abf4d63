/*
 * A plain data holder whose Id and four string fields map, through Newtonsoft.Json attributes, to
 * JSON keys spelled like the properties.
 */
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class DOExpressDTO
    {
        [JsonProperty("Id")]
        public long Id { get; set; }

        /// <summary>
        /// Absent keys leave these strings null.
        /// </summary>
        [JsonProperty("SheetNo")]
        public string SheetNo { get; set; }
        [JsonProperty("ExpressName")]
        public string ExpressName { get; set; }
        [JsonProperty("ExpressNo")]
        public string ExpressNo { get; set; }
        [JsonProperty("Memo")]
        public string Memo { get; set; }
    }
}
