/*
 * Holds one branch, item and quantity triple in private fields behind plain properties, with no
 * behavior of its own.
 */
using System;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class KTtmp
    {
        /**
        * 机构代码
        */
        private String _branch_no;
        /**
        * 商品代码
        */
        private String _item_no;
        /**
        * 在途数量
        */
        private Decimal? _stock_qty;
        /**
        * 机构代码
        */
        public String branch_no
        {
            get { return _branch_no; }
            set { this._branch_no = value; }
        }
        /**
        * 商品代码
        */
        public String item_no
        {
            get { return _item_no; }
            set { this._item_no = value; }
        }
        /**
        * 在途数量
        */
        public Decimal? stock_qty
        {
            // stock_qty is nullable, so a missing quantity reads as null rather than zero.
            get { return _stock_qty; }
            set { this._stock_qty = value; }
        }
    }
}
