/*
 * Holds an item's number and name beside the comb_item_no and comb_item_name pair, with no
 * behaviour.
 */
namespace EVMETOR.ESHOP5.Application.Prc
{
    public class PDeliveryValidateItemDTO
    {        
        public string item_no { get; set; }

        public string item_name { get; set; }

        public string comb_item_no { get; set; }

        public string comb_item_name { get; set; }
    }
}
