using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 配送短缺统计: a requisition line with its shortage.
    /// </summary>
    public class RptReplenishTraceShortDTO : BaseReportDTO
    {
        /// <summary>
        /// 配送分店编号
        /// </summary>
        public string d_branch_no { get; set; }

        /// <summary>
        /// 发货仓库名称
        /// </summary>
        public string dbranch_name { get; set; }

        /// <summary>
        /// 要货分店名称
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 收货仓库名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 款号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 自编码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 款号名称
        /// </summary>
        public string item_name { get; set; }

        public string unit_no { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        public string item_clsno { get; set; }

        public string item_brand { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string clsName { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 进价
        /// </summary>
        public decimal? price { get; set; }

        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 主供应商
        /// </summary>
        public string main_supcust { get; set; }

        /// <summary>
        /// 箱数转换
        /// </summary>
        public decimal? purchase_spec { get; set; }

        /// <summary>
        /// 经营方式
        /// </summary>
        public string item_sup_flag { get; set; }

        /// <summary>
        /// 维护库存
        /// </summary>
        public string item_stock { get; set; }

        /// <summary>
        /// 发货数量
        /// </summary>
        public decimal? order_qty { get; set; }

        /// <summary>
        /// 要货数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 收货数量
        /// </summary>
        public decimal? num1 { get; set; }

        /// <summary>
        /// 未收货数量
        /// </summary>
        public decimal? refused_qty { get; set; }

        /// <summary>
        /// 差额数量
        /// </summary>
        public decimal? ce_qty { get; set; }

        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 属性1
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 属性2
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 属性3
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 属性4
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 属性5
        /// </summary>
        public string pro_code5 { get; set; }

        public string pro_code6 { get; set; }

        public string brandName { get; set; }
    }
}
