using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Requisitions by item and requesting branch, with the stock of both sides.
    /// </summary>
    public class RptReplenishTraceStoreBranchItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 款号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 要货分店
        /// </summary>
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        /// <summary>
        /// 发货分店编码
        /// </summary>
        public string d_branch_no { get; set; }

        public string d_branch_name { get; set; }

        /// <summary>
        /// 自编码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 款号名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 类别
        /// </summary>
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }

        public string brand_name { get; set; }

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
        /// 主供应商编码
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 要货数量
        /// </summary>
        public decimal? real_qty { get; set; }

        public decimal? stock_qty { get; set; }

        public decimal? y_stock_qty { get; set; }

        public string item_barcode { get; set; }

        public string produce_date { get; set; }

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

        public string unit_no { get; set; }

        public string trans_no { get; set; }
    }
}
