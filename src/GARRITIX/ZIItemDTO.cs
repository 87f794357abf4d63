using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 传入参数临时类，用于获取SKU
    /// </summary>
    public class ZIItemDTO : BaseItemDTO
    {
        /// <summary>
        /// The shown price, sent in by the caller rather than computed here.
        /// </summary>
        public decimal? sale_price { get; set; } //showPrice

        /// <summary>
        /// Passed in from the business document so the lookup can work from the document's purchase
        /// price.
        /// </summary>
        public decimal? orgi_price { get; set; } //采购单对应的进价，根据业务单据来传参

        /// <summary>
        /// Nullable like the package ratio on the detail line, so a missing ratio travels through
        /// the lookup as null.
        /// </summary>
        public Nullable<System.Int32> package_ratio { get; set; }

        public string item_brandname { set; get; }

        public string item_brand { set; get; }

        public string item_clsname { set; get; }

        public string item_clsno { set; get; }

        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        /// <summary>The item's supplier at the branch (else its main supplier), which a purchase from a supplier must match.</summary>
        public string vendor_code { get; set; }
        /// <summary>The item type (combine_sta: ordinary, split, automatic conversion ...).</summary>
        public string item_no_type { get; set; }
    }
}
