/*
 * Extends BaseItemDTO with a nullable original price and a nullable sale price, each a plain
 * pass-through property; other item fields come from the base type.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VSItemDTO DTO类
    /// </summary>
    public class VSItemDTO : BaseItemDTO
    {
       private decimal? ori_sale_price;
       public decimal? Ori_Sale_Price
        {
            get { return ori_sale_price; }
            set { ori_sale_price = value; }
        }
        private decimal? __sale_price;
        public decimal? sale_price
        {
            get { return __sale_price; }
            set { __sale_price = value; }
        }       
    }
}
