/*
 * Holds one branch-per-category SKU setting as received for insert and modify. CreateEntity copies
 * every field except item_clsname and use_sku into the entity.
 */
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class BranchSkuSettingDTO : BaseEntityDTO
    {
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public int sku { get; set; }

        public int use_sku { get; set; }

        public string memo { get; set; }

        public string branch_no { get; set; }
    }
}
