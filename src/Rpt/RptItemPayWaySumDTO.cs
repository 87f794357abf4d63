/*
 * Holds one row of the item and payment-way report. Its property names match the column aliases of
 * the outer SELECT built in RptItemPayWaySumAppService, so they should change together.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;
    using System.Data.SqlClient;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;

    /// <summary>
    /// The private fields serve only as storage for the properties below, which add no checks or
    /// conversions.
    /// </summary>
    public class RptItemPayWaySumDTO : BaseReportDTO
    {

        private string


         _item_no;
        private string

         _item_subno;
        private string

         _item_name;
        private string

         _item_size;
        private string

         _unit_no;
        /// <summary>
        /// The prices are nullable because they come from a left join on the branch price table, so
        /// an item with no price row gives null.
        /// </summary>
        private decimal?

         _price;
        private decimal?

         _vip_price;
        private decimal?

         _sale_price;
        private decimal?

         _avg_price;
        private string

         _pay_way;
        private string

         _pay_name;
        private decimal?

         _assign_amount;
        private string

         _supcust_no;
        private string

         _sup_name;
        private string

         _item_clsno;
        private string

         _item_clsname;
        private string

         _item_brand;
        private string

         _item_brandname;
        public string item_no { get => _item_no; set => _item_no = value; }
        public string item_subno { get => _item_subno; set => _item_subno = value; }
        public string item_name { get => _item_name; set => _item_name = value; }
        public string item_size { get => _item_size; set => _item_size = value; }
        public string unit_no { get => _unit_no; set => _unit_no = value; }
        public decimal? price { get => _price; set => _price = value; }
        public decimal? vip_price { get => _vip_price; set => _vip_price = value; }
        public decimal? sale_price { get => _sale_price; set => _sale_price = value; }
        /// <summary>
        /// This is 0 rather than null when the group's signed quantities sum to zero, following the
        /// CASE in the report query.
        /// </summary>
        public decimal? avg_price { get => _avg_price; set => _avg_price = value; }
        public string pay_way { get => _pay_way; set => _pay_way = value; }
        public string pay_name { get => _pay_name; set => _pay_name = value; }
        /// <summary>
        /// Each per-line share is converted to numeric(12,2) before the outer SUM adds them
        /// together.
        /// </summary>
        public decimal? assign_amount { get => _assign_amount; set => _assign_amount = value; }
        public string supcust_no { get => _supcust_no; set => _supcust_no = value; }
        /// <summary>
        /// Holds '****' in place of the name when the query was built without supplier visibility.
        /// </summary>
        public string sup_name { get => _sup_name; set => _sup_name = value; }
        public string item_clsno { get => _item_clsno; set => _item_clsno = value; }
        public string item_clsname { get => _item_clsname; set => _item_clsname = value; }
        public string item_brand { get => _item_brand; set => _item_brand = value; }
        public string item_brandname { get => _item_brandname; set => _item_brandname = value; }
    }
}
