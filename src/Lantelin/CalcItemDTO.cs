/*
 * Holds one item line for a calculation: item number and name, sale and matched quantities kept as
 * strings, and a decimal sale price, each exposed through a plain get/set property with no logic.
 */
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    using ESHOP5.Common;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Infrastructure;

    public class CalcItemDTO
    {
        private string _item_no;
        private string _item_name;
        /// <summary>
        /// Quantities are text while the price is a decimal, so a caller must parse sale_qnty and
        /// match_qnty before doing arithmetic with sale_price.
        /// </summary>
        private string _sale_qnty;
        private string _match_qnty;
        /// <summary>
        /// An unset price reads as 0, not null.
        /// </summary>
        private decimal _sale_price;

        public string item_no
        {
            get{return _item_no;}
            set{_item_no = value;}
        }

        public string item_name
        {
            get{return _item_name;}
            set{_item_name = value;}
        }

        public string sale_qnty
        {
            get{return _sale_qnty;}
            set{_sale_qnty = value;}
        }

        public string match_qnty
        {
            get{return _match_qnty;}
            set{_match_qnty = value;}
        }

        public decimal sale_price
        {
            get{return _sale_price;}
            set{_sale_price = value;}
        }
    }
}
