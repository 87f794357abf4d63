/*
 * Plain data holder for one filter row of a group. It is keyed by flow_id and group_no and names
 * an item_no and type. It can hold three kinds of from/to bounds (amount, number and text) and
 * value lists.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipMarketingGroupFiltersDTO
    {
        public decimal flow_id { get; set; }
        public decimal group_no { get; set; }
        public string item_no { get; set; }
        public string name_value_list { get; set; }
        public string type { get; set; }
        /// <summary>
        /// All range bounds are kept as strings, including the amount and number ranges, so any
        /// parsing happens wherever the row is used.
        /// </summary>
        public string value_amt_from { get; set; }
        public string value_amt_to { get; set; }
        public string value_list { get; set; }
        public string value_num_from { get; set; }
        public string value_num_to { get; set; }
        public string value_text_from { get; set; }
        public string value_text_to { get; set; }
    }
}
