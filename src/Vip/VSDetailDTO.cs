/*
 * Holds one detail row of a sheet: the sheet number, the item's number and name, an original
 * price, a sale price and a quantity. Each value sits in a private field behind a get/set property
 * that does no checks or conversions.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VSDetailDTO DTO类
    /// </summary>
    public class VSDetailDTO 
    {
        private string __item_no;
        private string __sheet_no;
        /// <summary>
        /// Prices and quantity are nullable, so an unset value stays null rather than reading as
        /// zero; callers must handle null before doing arithmetic with them.
        /// </summary>
        private decimal? __ori_sale_price;
        private decimal? __sale_price;
        private decimal? __vip_qty;
        private string __item_name;

        public string SheetNo
        {
            get { return __sheet_no; }
            set { __sheet_no = value; }
        }
        public string item_no
        {
            get { return __item_no; }
            set { __item_no = value; }
        }
        public string item_name
        {
            get { return __item_name; }
            set { __item_name = value; }
        }
        public decimal? SalePrice     //促销价      
        {
            get { return __sale_price; }
            set { __sale_price = value; }
        }
        public decimal? VipQty     //活动量      
        {
            get { return __vip_qty; }
            set { __vip_qty = value; }
        }
        public decimal? Ori_Sale_Price
        {
            get { return __ori_sale_price; }
            set { __ori_sale_price = value; }
        }
    }
}
