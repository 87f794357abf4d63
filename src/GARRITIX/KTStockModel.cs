using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Stock figures for one item: store distribution stock, warehouse distribution stock and
    /// dyqty; every figure may be null when no value was read.
    /// </summary>
    public class KTStockModel
    {
        /**
        * 商品代码
        */
        private String _item_no;
        /**
        * 门店配送库存
        */
        private Decimal? _stock_qty;
        /**
        * 仓库配送库存
        */
        private Decimal? _other_stock_qty;
        /**
        * 在途
        */
        private Decimal? _dyqty;
        public String item_no
        {
            get { return _item_no; }
            set { this._item_no = value; }
        }
        public Decimal? stock_qty
        {
            get { return _stock_qty; }
            set { this._stock_qty = value; }
        }
        public Decimal? other_stock_qty
        {
            get { return _other_stock_qty; }
            set { this._other_stock_qty = value; }
        }
        public Decimal? dyqty
        {
            get { return _dyqty; }
            set { this._dyqty = value; }
        }
        /// <summary>条码 of a line kept by barcode (stock type P); empty for stock kept by item.</summary>
        public String item_barcode { get; set; }
        /// <summary>库存类型 of the item.</summary>
        public String stock_type { get; set; }
        /// <summary>The branch the quantities are of.</summary>
        public String branch_no { get; set; }
    }
}
