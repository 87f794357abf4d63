/*
 * Plain data classes with no behaviour of their own, carrying vip card allocation data. The list
 * and single-record classes declare the same nine string properties, pairing a card with its type,
 * salesman and branch. The salesman class adds a vip_count, and the flow class records a card with
 * its old and new sale ids. The filter class holds query inputs, including a selectAll flag and a
 * nullable totalCount.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ISHOP4.BLL;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Its property set is identical to VipAllocationDTO below, so a change to one usually needs
    /// the same change in the other.
    /// </summary>
    public class VipAllocationListDTO : BaseEntityDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string card_type_name { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
    public class VipAllocationDTO : BaseEntityDTO
    {
        public string card_id { get; set; }
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string card_type { get; set; }
        public string card_type_name { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
    public class VipAllocationSalesmanDTO : BaseEntityDTO
    {
        public string pid { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        /// <summary>
        /// A plain int, so it defaults to 0 when no value is assigned.
        /// </summary>
        public int vip_count { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
    /// <summary>
    /// Each instance links one card_id to the sale id it moved from and the one it moved to.
    /// </summary>
    public class VipAllocationFlowDTO : BaseEntityDTO
    {
        public string card_id { get; set; }
        public string old_sale_id { get; set; }
        public string new_sale_id { get; set; }
    }
    public class VipAllocationFilter
    {
        public string saleId { get; set; }
        public string card_type { get; set; }
        public string card_no { get; set; }
        public string branch_no { get; set; }
        public string newSaleId { get; set; }
        public bool selectAll { get; set; }
        /// <summary>
        /// Nullable, so a missing count stays null rather than reading as 0.
        /// </summary>
        public int? totalCount { get; set; }
    }
}
