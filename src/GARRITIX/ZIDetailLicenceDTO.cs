/*
 * Holds one licence record attached to an item row on a sheet, keyed by sheet number, item number
 * and flow_id, along with the item's barcode and brand.
 */
using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 证照明细记录
    /// </summary>
    public class ZIDetailLicenceDTO
    {
        public decimal? flow_id { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }

        public string item_name { get; set; }

        public String item_barcode { get; set; }
        public string item_brandname { get; set; }

        public string item_brand { get; set; }

        public string licence { get; set; }
        public string licence_type { get; set; }

        /// <summary>
        /// A plain int, so a record deserialized without this field reads 0.
        /// </summary>
        public int delete_flag { get; set; }

        public string tradeType { set; get; }

        /// <summary>
        /// 标记用户编辑时修改的证照,1为已修改，0为未修改
        /// </summary>
        public int update_flag { get; set; }
    }
}
