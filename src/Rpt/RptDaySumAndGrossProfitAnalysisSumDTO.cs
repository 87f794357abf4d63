using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row of the daily summary. Property names must match the query's column aliases, or the
    /// values stay null. oper_date is text in yyyy-mm-dd form.
    /// </summary>
    public class RptDaySumAndGrossProfitAnalysisSumDTO : BaseReportDTO
    {
        ///<summary>
        ///门店编号
        ///</summary>
        public string branch_no { get; set; }

        ///<summary>
        ///门店名称
        ///</summary>
        public string branch_name { get; set; }

        ///<summary>
        ///日期
        ///</summary>
        public string oper_date { get; set; }

        ///<summary>
        ///零售数量
        ///</summary>
        public decimal? sale_qty { get; set; }

        ///<summary>
        ///零售金额
        ///</summary>
        public decimal? sale_amt { get; set; }

        ///<summary>
        ///零售退货数量
        ///</summary>
        public decimal? ret_qty { get; set; }

        ///<summary>
        ///零售退货金额
        ///</summary>
        public decimal? ret_amt { get; set; }

        ///<summary>
        ///赠送数量
        ///</summary>
        public decimal? giv_qty { get; set; }

        ///<summary>
        ///赠送金额
        ///</summary>
        public decimal? giv_amt { get; set; }

        ///<summary>
        ///小计数量
        ///</summary>
        public decimal? sum_qty { get; set; }

        ///<summary>
        ///小计金额
        ///</summary>
        public decimal? sum_amt { get; set; }
    }
}
