using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// A barcode of an item, with the batch dates it carries in a branch.
    /// </summary>
    [Serializable]
    public class ItemBarcodeDTO
    {
        public string item_no { get; set; }
        public string item_barcode { get; set; }
        public string branch_no { get; set; }
        public DateTime? produce_date { get; set; }
        public DateTime? valid_date { get; set; }
    }
}
