using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 退料报表，按商品DTO
    /// </summary>
    public class LliaoBackRptQueryByItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品分类编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品分类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 实盘数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? mrin_money { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_money { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public decimal? tax { get; set; }
    }
}
