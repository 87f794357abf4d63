/*
 * Holds one row of the per-day direct-delivery result. Each snake_case property wraps a private
 * field, and its name matches a column alias of the day query.
 */
using System;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 直配查询按天返回结果
    /// </summary>
    public class RptDirectDeliveryQueryDayDTO : BaseReportDTO
    {
        /// <summary>
        /// 销售金额
        /// </summary>
        private Nullable<decimal> saleTotal;
        /// <summary>
        /// 调出销售金额
        /// </summary>
        private Nullable<decimal> moSaleTotal;
        /// <summary>
        /// 调入销售金额
        /// </summary>
        private Nullable<decimal> miSaleTotal;
        /// <summary>
        /// 调出数量
        /// </summary>
        private Nullable<decimal> moQty;
        /// <summary>
        /// 调出大数
        /// </summary>
        private Nullable<decimal> moLargeQty;
        /// <summary>
        /// 调出金额
        /// </summary>
        private Nullable<decimal> moAmt;
        /// <summary>
        /// 不含税调出金额
        /// </summary>
        private Nullable<decimal> notaxMoAmt;
        /// <summary>
        /// 调入数量
        /// </summary>
        private Nullable<decimal> miQty;
        /// <summary>
        /// 调入大数
        /// </summary>
        private Nullable<decimal> miLargeQty;
        /// <summary>
        /// 调入金额
        /// </summary>
        private Nullable<decimal> miAmt;
        /// <summary>
        /// 不含税调入金额
        /// </summary>
        private Nullable<decimal> notaxMiAmt;
        /// <summary>
        /// 税额
        /// </summary>
        private Nullable<decimal> taxAmt;
        /// <summary>
        /// 工作日期
        /// </summary>
        private string workDate;

        /// <summary>
        /// Holds the query's work_date text, date part only, in yyyy-mm-dd form; it is a string, so
        /// no date conversion applies.
        /// </summary>
        public string work_date
        {
            get { return this.workDate; }
            set { this.workDate = value; }
        }

        /// <summary>
        /// mi_* hold DI figures and mo_* hold DO figures. Untaxed amounts are amount/(1+tax); for
        /// example, 22.6 at tax 0.13 gives 20.
        /// </summary>
        public Nullable<decimal> mi_amt
        {
            get { return this.miAmt; }
            set { this.miAmt = value; }
        }
        public Nullable<decimal> notax_mi_amt
        {
            get { return this.notaxMiAmt; }
            set { this.notaxMiAmt = value; }
        }
        /// <summary>
        /// Signed: DI tax adds and DO tax subtracts, so a day with only dispatches shows a negative
        /// value.
        /// </summary>
        public Nullable<decimal> tax_amt
        {
            get { return this.taxAmt; }
            set { this.taxAmt = value; }
        }
        public Nullable<decimal> mi_qty
        {
            get { return this.miQty; }
            set { this.miQty = value; }
        }
        public Nullable<decimal> mi_large_qty
        {
            get { return this.miLargeQty; }
            set { this.miLargeQty = value; }
        }
        public Nullable<decimal> mo_qty
        {
            get { return this.moQty; }
            set { this.moQty = value; }
        }
        public Nullable<decimal> mo_large_qty
        {
            get { return this.moLargeQty; }
            set { this.moLargeQty = value; }
        }
        public Nullable<decimal> mo_amt
        {
            get { return this.moAmt; }
            set { this.moAmt = value; }
        }
        public Nullable<decimal> notax_mo_amt
        {
            get { return this.notaxMoAmt; }
            set { this.notaxMoAmt = value; }
        }

        public Nullable<decimal> sale_total
        {
            get { return this.saleTotal; }
            set { this.saleTotal = value; }
        }

        public Nullable<decimal> mosale_total
        {
            get { return this.moSaleTotal; }
            set { this.moSaleTotal = value; }
        }

        public Nullable<decimal> misale_total
        {
            get { return this.miSaleTotal; }
            set { this.miSaleTotal = value; }
        }
    }
}
