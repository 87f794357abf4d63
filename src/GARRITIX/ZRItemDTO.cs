/*
 * Extends the base item data with retail price, storage location, packaging, class, brand, box
 * link and supplier fields. Each is a plain property over a private backing field, with no
 * conversion or validation.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class ZRItemDTO : BaseItemDTO
    {
        /// <summary>
        /// This sale_price has no JsonConverter attribute, unlike the one in ZRDetailDTO, so
        /// default decimal serialization applies.
        /// </summary>
        private decimal? _sale_price;
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price
        {
            get { return _sale_price; }
            set { _sale_price = value; }
        }
        private string _place_no;
        /// <summary>
        /// 货位编号
        /// </summary>
        public string place_no
        {
            get
            {
                return _place_no;
            }
            set
            {
                _place_no = value;
            }
        }
        private string _place_name;
        /// <summary>
        /// 货位名称
        /// </summary>
        public string place_name
        {
            get
            {
                return _place_name;
            }
            set
            {
                _place_name = value;
            }
        }
        /// <summary>
        /// 包装规格
        /// </summary>
        private int? _package_ratio;
        /// <summary>
        /// package_ratio is nullable, so a missing ratio stays null rather than becoming 0.
        /// </summary>
        public int? package_ratio
        {
            get
            {
                return _package_ratio;
            }
            set
            {
                _package_ratio = value;
            }
        }
        private string _item_clsname;
        /// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }
        private string _item_brandname;
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname
        {
            get { return _item_brandname; }
            set { _item_brandname = value; }
        }
        /// <summary>
        /// box_conn_qty is held as a string, so no numeric converter or formatting applies to it.
        /// </summary>
        private string _box_conn_qty;
        /// <summary>
        /// 商品箱关联数量自编ID
        /// </summary>
        public string box_conn_qty
        {
            get { return _box_conn_qty; }
            set { _box_conn_qty = value; }
        }
        private string _sup_name;
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name
        {
            get { return _sup_name; }
            set { _sup_name = value; }
        }
        private string _item_brand;
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand
        {
            get { return _item_brand; }
            set { _item_brand = value; }
        }
        private string _item_clsno;
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }
    }
}
