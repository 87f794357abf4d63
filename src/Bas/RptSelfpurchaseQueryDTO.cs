using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Report row for directly delivered, self-purchased goods: store scope, item, supplier, sale
    /// way, category and brand, each code paired with its display name. sup_rate is nullable, so a
    /// missing input tax rate stays null and is not read as zero.
    /// </summary>
    public class RptSelfpurchaseQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 自采直送商品的营运范围
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 营运范围名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 自采直送商品的商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 自采直送商品的名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 自采直送商品的规格
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 自采直送商品的计量单位编号
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supcust_name { get; set; }
        /// <summary>
        /// 销售方式名称
        /// </summary>
        public string sale_wayname { get; set; }
        /// <summary>
        /// 进项税率
        /// </summary>
        public decimal? sup_rate { get; set; }
        /// <summary>
        /// 类别编号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
    }
}
