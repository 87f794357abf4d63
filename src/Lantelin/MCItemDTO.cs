/*
 * Extends BaseItemDTO with item attributes shown next to a sheet line: retail price, storage
 * location, supplier name and code, category, brand, box pack quantity, a retail amount and a
 * quantity. Every member is a plain field-backed property with no logic, so values are whatever
 * the caller assigns.
 */
using EVMETOR.ESHOP5.Application.Core;using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// The decimal fields are nullable, so null means the value was never filled in, which is
    /// distinct from zero.
    /// </summary>
    public class MCItemDTO : BaseItemDTO
    {
        private decimal? _salePrice;
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price
        {
            get { return _salePrice; }
            set { _salePrice = value; }
        }
        private string _productArea;
        /// <summary>
        /// 货位
        /// </summary>
        public string product_area
        {
            get { return _productArea; }
            set { _productArea = value; }
        }
        private string _supName;
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name
        {
            get { return _supName; }
            set { _supName = value; }
        }
        private string _supcustNo;
        /// <summary>
        /// 编号
        /// </summary>
        public string supcust_no
        {
            get { return _supcustNo; }
            set { _supcustNo = value; }
        }
        private string _itemClsname;
        public string item_clsname
        {
            get { return _itemClsname; }
            set { _itemClsname = value; }
        }
        private string _itemClsno;
        public string item_clsno
        {
            get { return _itemClsno; }
            set { _itemClsno = value; }
        }
        /// <summary>
        /// The pack quantity is kept as a string, so arithmetic on it needs an explicit parse and
        /// may meet non-numeric text.
        /// </summary>
        private string _boxConnQty;
        public string box_conn_qty
        {
            get { return _boxConnQty; }
            set { _boxConnQty = value; }
        }
        private string _itemBrandname;
        public string item_brandname
        {
            get { return _itemBrandname; }
            set { _itemBrandname = value; }
        }
        private string _itemSupcust;
        public string item_supcust
        {
            get { return _itemSupcust; }
            set { _itemSupcust = value; }
        }
        /// <summary>
        /// 零售金额
        /// </summary>
        private decimal? _saleTotal;
        /// <summary>
        /// Nothing here computes sale_total from sale_price and item_qty; each is set on its own
        /// and they can disagree.
        /// </summary>
        public decimal? sale_total
        {
            get { return _saleTotal; }
            set { _saleTotal = value; }
        }
        private decimal? _itemQty;
        public decimal? item_qty
        {
            get { return _itemQty; }
            set { _itemQty = value; }
        }
    }
}
