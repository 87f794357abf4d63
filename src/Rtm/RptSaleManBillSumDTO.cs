/*
 * Holds one row of the salesperson summary, with properties named after the columns the report SQL
 * returns, including the optional voucher and net-receipts columns.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 营业员单据汇总表
    /// </summary>
    public class RptSaleManBillSumDTO : Core.BaseReportDTO
    {
        #region 营业员单据汇总属性

        /// <summary>
        ///营业员编码
        /// </summary>
        public string sale_man { get; set; }
        
        /// <summary>
        ///营业员名称
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// Net quantity: sales and gifts count as positive, returns as negative.
        /// </summary>
        public System.Nullable<decimal> all_qty { get; set; }

        /// <summary>
        /// Share of this salesperson's net quantity in the filtered total, or 0 when that total is
        /// 0.
        /// </summary>
        public System.Nullable<decimal> qty_percent { get; set; }

        /// <summary>
        /// Net amount: sales minus returns, with gifts left out.
        /// </summary>
        public System.Nullable<decimal> all_money { get; set; }

        /// <summary>
        /// Share of the net amount in the filtered total, or 0 when that total is 0.
        /// </summary>
        public System.Nullable<decimal> money_percent { get; set; }

        public System.Nullable<decimal> sale_qty { get; set; }

        public System.Nullable<decimal> sale_money { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public System.Nullable<decimal> ret_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public System.Nullable<decimal> ret_money { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public System.Nullable<decimal> giv_qty { get; set; }

        /// <summary>
        /// 储值金额
        /// </summary>
        public System.Nullable<decimal> sum_cz_amt { get; set; }

        /// <summary>
        /// 购物券金额
        /// </summary>
        public System.Nullable<decimal> gift_amt { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public System.Nullable<decimal> net_receipts_amt { get; set; }

        #endregion
    }
}
