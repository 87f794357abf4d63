namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 导入重复商品: an item code (with its batch) that an import file holds more than once: the
    /// first row it stands on, the later rows, how often it stands and its total quantity.
    /// </summary>
    public class RepeatItemDTO
    {
        public string item_no { get; set; }

        /// <summary>批次 (logistics barcode)</summary>
        public string item_barcode { get; set; }

        /// <summary>The file row the code first stands on.</summary>
        public int idx { get; set; }

        /// <summary>The later rows, comma separated.</summary>
        public string idxs { get; set; }

        /// <summary>How many rows hold the code.</summary>
        public int cnt { get; set; }

        /// <summary>The quantity of all its rows.</summary>
        public decimal sumQty { get; set; }
    }
}
