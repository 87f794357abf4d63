/*
 * Holds one row of the monthly sales analysis. The row carries quantity, sales amount, reference
 * cost and gross profit for three periods: the month of the chosen business date, the month
 * before, and the same month a year earlier. It also carries growth values and rates derived from
 * those figures. The brand and category report services fill these nullable decimals from SQL
 * columns of the same names, where each figure is wrapped in isnull, so a group without sales gets
 * 0 rather than null. Subclasses add the code and name of the group each row describes.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品销售分析-通用Dto对象
    /// </summary>
    public class RptClsBrandSaleAnalysisBaseDTO : BaseReportDTO
    {
        #region 商品销售
        /// <summary>
        /// 商品销售-当月销售量
        /// </summary>
        public decimal? thisMonth_qty
        {
            // Net quantity for the month: sold plus sent minus returned, summed over the daily
            // rows that fall in the month of the business date.
            get;
            set;
        }

        /// <summary>
        /// 商品销售-上月销售量
        /// </summary>
        public decimal? prevMonth_qty
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-去年同月销售量
        /// </summary>
        public decimal? sameMonth_qty
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月数量增长
        /// </summary>
        public decimal? thismonth_growQty
        {
            // Filled as the current quantity minus the previous month's. When the previous month
            // is 0 it is the current quantity itself, e.g. 120 and 100 give 20.
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月数量增长比率
        /// </summary>
        public decimal? thismonth_rateQty
        {
            // A fraction, not a percent: (current - previous) / previous, so 120 against 100 gives
            // 0.2. With a previous value of 0 it is 1 when the current value is nonzero and 0
            // otherwise. The amount and profit rate fields below follow the same rule.
            get;
            set;
        }

        /// <summary>
        /// 商品销售-去年同期增长
        /// </summary>
        public decimal? samemonth_growQty
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-去年同减增长率
        /// </summary>
        public decimal? samemonth_rateQty
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月销售额
        /// </summary>
        public decimal? thisMonth_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-上月销售额
        /// </summary>
        public decimal? prevMonth_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-去年同月销售额
        /// </summary>
        public decimal? sameMonth_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月销售额增长比率
        /// </summary>
        public decimal? thismonth_growAmt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月销售额增长率
        /// </summary>
        public decimal? thismonth_ratAmt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月销售额增长比率
        /// </summary>
        public decimal? samemonth_growAmt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-去年同月增长率
        /// </summary>
        public decimal? samemonth_ratAmt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月参考成本
        /// </summary>
        public decimal? thisCost_amt
        {
            // Sum of the daily average cost amount, less the sent quantity times the cost price.
            get;
            set;
        }

        /// <summary>
        /// 商品销售-上月参考成本
        /// </summary>
        public decimal? prevCost_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-去年同月参考成本
        /// </summary>
        public decimal? sameCost_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月销售毛利额
        /// </summary>
        public decimal? thisMonth_profitamt
        {
            // Net sales amount minus (sold - returned + sent) quantity times cost price. It is
            // computed separately from the cost field, so it need not equal amount minus cost.
            get;
            set;
        }

        /// <summary>
        /// 商品销售-上月销售毛利额
        /// </summary>
        public decimal? prevMonth_profitamt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-去年同月销售毛例额
        /// </summary>
        public decimal? sameMonth_profitamt
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月销售毛利额比值
        /// </summary>
        public decimal? thismonth_paratVal
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月销售毛利额比率
        /// </summary>
        public decimal? thismonth_parat
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-去年同月销售毛利额比值
        /// </summary>
        public decimal? samemonth_paratVal
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-去年同期销售毛利额比率
        /// </summary>
        public decimal? samemonth_parat
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-当月单品SO占比
        /// </summary>
        public decimal? thisMonth_soposRate
        {
            // Summed average profit divided by sales amount including wholesale, e.g. 30 over 200
            // gives 0.15. It is 0 when either the profit or the amount is 0.
            get;
            set;
        }

        /// <summary>
        /// 商品销售-上月单品SO占比
        /// </summary>
        public decimal? prevMonth_soposRate
        {
            get;
            set;
        }

        /// <summary>
        /// 商品销售-去年同月单品SO占比
        /// </summary>
        public decimal? sameMonth_soposRate
        {
            get;
            set;
        }

        #endregion
    }
}
