using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Item record for this grid, adding sale price, category, main supplier and box data to
    /// BaseItemDTO. Every added field is nullable, so an unset value stays null.
    /// </summary>
    public class DYKTItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 售价
        /// </summary>
        private decimal? _sale_price;
        /// <summary>
        /// 产品区域
        /// </summary>
        private string _product_area;
        /// <summary>
        /// 箱规（入库单位转换率）
        /// </summary>
        private int? _package_ratio;
        /// <summary>
        /// 分类代码
        /// </summary>
        private string _item_clsno;
        /// <summary>
        /// 分类名称
        /// </summary>
        private string _item_clsname;
        /// <summary>
        /// 主供应商编码
        /// </summary>
        private string _main_supcust;
        /// <summary>
        /// 主供应商名称
        /// </summary>
        private string _main_supcustname;

        /// <summary>
        /// Kept as a string, unlike the numeric package_ratio, so nothing here checks that it holds
        /// a number.
        /// </summary>
        private string _box_conn_qty;

        /// <summary>
        /// Unlike DYKTDetailDTO.sale_price, this has no EvmetorDecimalConverter, so it serializes
        /// with Newtonsoft's default decimal handling.
        /// </summary>
        public decimal? sale_price { get { return _sale_price; } set { _sale_price = value; } }

        public string product_area { get { return _product_area; } set { _product_area = value; } }

        public int? package_ratio { get { return _package_ratio; } set { _package_ratio = value; } }

        public string item_clsno { get { return _item_clsno; } set { _item_clsno = value; } }

        public string item_clsname { get { return _item_clsname; } set { _item_clsname = value; } }

        public string main_supcust { get { return _main_supcust; } set { _main_supcust = value; } }

        public string main_supcustname { get { return _main_supcustname; } set { _main_supcustname = value; } }
        /// <summary>
        /// 每箱数量
        /// </summary>
        public string box_conn_qty { get { return _box_conn_qty; } set { _box_conn_qty = value; } }
    }
}
