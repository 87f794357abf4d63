using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Item row for a production order. box_conn_qty is held as a string, not a number, so callers
    /// must parse it before doing arithmetic.
    /// </summary>
    public class MKItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 商品产地
        /// </summary>
        public string product_area { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 商品类别编号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 箱联系数
        /// </summary>
        public string box_conn_qty { get; set; }
        /// <summary>
        /// 商品品牌
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string item_supcust { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_total { get; set; }
    }
}
