namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// The licence record of one line of a purchase sheet (PI): the item, its barcode and the
    /// licence file names kept on the line.
    /// </summary>
    public class PIDetailLicenceDTO
    {
        public decimal? flow_id { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public string item_barcode { get; set; }
        public string licence { get; set; }
        public string licence_type { get; set; }
    }
}
