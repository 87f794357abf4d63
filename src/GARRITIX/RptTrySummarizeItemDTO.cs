using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 试销调出入汇总（按商品）: trial-goods transfers out and in by item.
    /// </summary>
    public class RptTrySummarizeItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 款号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 自编码
        /// </summary>
        public string item_subno { get; set; }

        public string item_size { get; set; }

        public string unit_no { get; set; }

        public string sup_name { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 售价汇总
        /// </summary>
        public decimal? sale_total { get; set; }

        /// <summary>
        /// 调出数量
        /// </summary>
        public decimal? mo_qty { get; set; }

        /// <summary>
        /// 调入数量
        /// </summary>
        public decimal? mi_qty { get; set; }

        /// <summary>
        /// 调出金额
        /// </summary>
        public decimal? mo_amt { get; set; }

        /// <summary>
        /// 调入金额
        /// </summary>
        public decimal? mi_amt { get; set; }

        /// <summary>
        /// 调出价
        /// </summary>
        public decimal? mo_sale_price { get; set; }

        /// <summary>
        /// 调入价
        /// </summary>
        public decimal? mi_sale_price { get; set; }

        /// <summary>
        /// 调出零售金额
        /// </summary>
        public decimal? mo_sale_amt { get; set; }

        /// <summary>
        /// 调入零售金额
        /// </summary>
        public decimal? mi_sale_amt { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }

        /// <summary>
        /// 调出不含税金额
        /// </summary>
        public decimal? notax_mo_amt { get; set; }

        /// <summary>
        /// 调入不含税金额
        /// </summary>
        public decimal? notax_mi_amt { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }
    }
}
