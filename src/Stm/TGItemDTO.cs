/*
 * Extends the base item DTO with a retail price, product area, box_conn_qty text and db_no, all as
 * plain pass-through properties.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using EVMETOR.ESHOP5.Application.Core;

    public class TGItemDTO : BaseItemDTO 
    {
        private decimal? _salePrice;

        private string _productArea;

        private string _boxConnQty;

        private string _dbNo;

        /// <summary>
        /// Unlike TGDetailDTO.sale_price, this property has no EvmetorDecimalConverter, so it
        /// serializes with Newtonsoft's default decimal format.
        /// </summary>
        public decimal? sale_price
        {
            get { return _salePrice;} 
            set { _salePrice = value; }
        }

        public string product_area
        {
            get { return _productArea;} 
            set { _productArea = value; }
        }

        public string box_conn_qty
        {
            get { return _boxConnQty;} 
            set { _boxConnQty = value; }
        }

        public string db_no
        {
            get { return _dbNo;} 
            set { _dbNo = value; }
        }
    }
}
