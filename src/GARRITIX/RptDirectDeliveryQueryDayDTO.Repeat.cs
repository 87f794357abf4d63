namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// One report row per work_date. Property names correspond to the query's column aliases, and
    /// work_date holds the yyyy-mm-dd text produced by the query.
    /// </summary>
    public class RptDirectDeliveryQueryDayDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 营业金额
        /// </summary>
        public decimal? sale_total { get; set; }
        /// <summary>
        /// 调出金额
        /// </summary>
        public decimal? mosale_total { get; set; }
        /// <summary>
        /// 调入金额
        /// </summary>
        public decimal? misale_total { get; set; }

        /// <summary>
        /// 调出数量
        /// </summary>
        public decimal? mo_qty { get; set; }
        /// <summary>
        /// 调出箱数
        /// </summary>
        public decimal? mo_large_qty { get; set; }
        /// <summary>
        /// 调出金额
        /// </summary>
        public decimal? mo_amt { get; set; }
        /// <summary>
        /// 调出不含税金额
        /// </summary>
        public decimal? notax_mo_amt { get; set; }

        /// <summary>
        /// 调入数量
        /// </summary>
        public decimal? mi_qty { get; set; }
        /// <summary>
        /// 调入箱数
        /// </summary>
        public decimal? mi_large_qty { get; set; }
        /// <summary>
        /// 调入金额
        /// </summary>
        public decimal? mi_amt { get; set; }
        /// <summary>
        /// 调入不含税金额
        /// </summary>
        public decimal? notax_mi_amt { get; set; }

        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }//税额

        /// <summary>
        /// 配货日期
        /// </summary>
        public string work_date { get; set; }
    }
}
