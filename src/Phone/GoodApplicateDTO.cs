namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 商品申请 (phone): a new item a branch asks for; PhoneBasicAppService saves it as a pending
    /// t_bd_appitem_info row that approval copies into t_bd_item_info.
    /// </summary>
    public class GoodApplicateDTO
    {
        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 自编码
        /// </summary>
        public string sub_no { get; set; }

        /// <summary>
        /// 简称
        /// </summary>
        public string item_subname { get; set; }

        /// <summary>
        /// 助记码
        /// </summary>
        public string item_rem { get; set; }

        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 规格型号
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 计量方式
        /// </summary>
        public string measure_flag { get; set; }

        /// <summary>
        /// 组合状态
        /// </summary>
        public string combine_sta { get; set; }

        /// <summary>
        /// 商品图片
        /// </summary>
        public string pictures { get; set; }

        /// <summary>
        /// 主供应商编码
        /// </summary>
        public string supplies_no { get; set; }

        /// <summary>
        /// 主供应商名称
        /// </summary>
        public string supplies_name { get; set; }

        /// <summary>
        /// 进价
        /// </summary>
        public decimal? price { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 批发价
        /// </summary>
        public decimal? base_price { get; set; }

        /// <summary>
        /// VIP售价
        /// </summary>
        public decimal? vip_price { get; set; }

        /// <summary>
        /// VIP2售价
        /// </summary>
        public decimal? vip_price2 { get; set; }

        /// <summary>
        /// VIP3售价
        /// </summary>
        public decimal? vip_price3 { get; set; }

        /// <summary>
        /// VIP4售价
        /// </summary>
        public decimal? vip_price4 { get; set; }

        /// <summary>
        /// VIP5售价
        /// </summary>
        public decimal? vip_price5 { get; set; }

        /// <summary>
        /// 进项税 (0 到 1)
        /// </summary>
        public decimal? purchase_tax { get; set; }

        /// <summary>
        /// 销项税 (0 到 1)
        /// </summary>
        public decimal? sale_tax { get; set; }

        /// <summary>
        /// 订货周期
        /// </summary>
        public int? po_cycle { get; set; }

        /// <summary>
        /// 箱数转换 (saving sets 1)
        /// </summary>
        public decimal purchase_spec { get; set; }

        /// <summary>
        /// 包装比 (saving sets 1)
        /// </summary>
        public decimal package_ratio { get; set; }

        /// <summary>
        /// 状态 (saving sets 1)
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// 销售标识 (saving sets 0)
        /// </summary>
        public string sale_flag { get; set; }

        /// <summary>
        /// 库存类型 (saving sets B)
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 经营方式, from the supplier
        /// </summary>
        public string item_sup_flag { get; set; }

        /// <summary>
        /// 供应商扣率, from the supplier
        /// </summary>
        public decimal? sup_ly_rate { get; set; }
    }
}
