/*
 * Row shape for listing and exporting branch-per-category SKU settings; the default sort and
 * export filters are written against these properties.
 */
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class BranchSkuSettingListDTO:BaseEntityDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }

        public int sku { get; set; }

        public int use_sku { get; set; }

        public string memo { get; set; }

        public string branch_no { get; set; }
    }
}
