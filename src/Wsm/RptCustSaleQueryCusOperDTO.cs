/*
 * Holds one row of the customer and salesperson sales report. Its snake_case property names equal
 * the column aliases selected by RptCustSaleQueryCusOperAppService. Every property is a plain
 * get/set over a private field with no checks or conversion. All numeric fields are nullable
 * except profit_per.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Used as the row type argument of BaseReportAppService in the report service. Renaming a
    /// property breaks its match with the SQL alias of the same name.
    /// </summary>
    public class RptCustSaleQueryCusOperDTO : BaseReportDTO
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        private string supNo;
        /// <summary>
        /// 客户名称
        /// </summary>
        private string supName;
        /// <summary>
        /// 业务员编码
        /// </summary>
        private string orderMan;
        /// <summary>
        /// 业务员名称
        /// </summary>
        private string operName;
        /// <summary>
        /// 小计数量
        /// </summary>
        private decimal? smlQty;
        /// <summary>
        /// 小计金额
        /// </summary>
        private decimal? smlAmt;
        /// <summary>
        /// 销售数量
        /// </summary>
        private decimal? realQty;
        /// <summary>
        /// 销售金额
        /// </summary>
        private decimal? subAmt;
        /// <summary>
        /// 退货数量
        /// </summary>
        private decimal? returnQty;
        /// <summary>
        /// 退货金额
        /// </summary>
        private decimal? returnAmt;
        /// <summary>
        /// 赠送数量
        /// </summary>
        private decimal? sendQty;
        /// <summary>
        /// 赠送金额
        /// </summary>
        private decimal? sendAmt;
        /// <summary>
        /// 成本金额
        /// </summary>
        private decimal? costAmt;
        /// <summary>
        /// 毛利金额
        /// </summary>
        private decimal? avgAmt;
        /// <summary>
        /// 毛利%
        /// </summary>
        private decimal profitPer;

        /// <summary>
        /// 客户编码
        /// </summary>
        public string sup_no
        {
            // sup_no is also the default sort column returned by GetDefaultSort.
            get
            {
                return this.supNo;
            }
            set
            {
                this.supNo = value;
            }
        }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string sup_name
        {
            get
            {
                return this.supName;
            }
            set
            {
                this.supName = value;
            }
        }
        /// <summary>
        /// 业务员编码
        /// </summary>
        public string order_man
        {
            get
            {
                return this.orderMan;
            }
            set
            {
                this.orderMan = value;
            }
        }
        /// <summary>
        /// 业务员名称
        /// </summary>
        public string oper_name
        {
            get
            {
                return this.operName;
            }
            set
            {
                this.operName = value;
            }
        }
        /// <summary>
        /// 小计数量
        /// </summary>
        public decimal? sml_qty
        {
            // Net quantity: SO real plus gift quantity minus the same for RI.
            get
            {
                return this.smlQty;
            }
            set
            {
                this.smlQty = value;
            }
        }
        /// <summary>
        /// 小计金额
        /// </summary>
        public decimal? sml_amt
        {
            get
            {
                return this.smlAmt;
            }
            set
            {
                this.smlAmt = value;
            }
        }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? real_qty
        {
            get
            {
                return this.realQty;
            }
            set
            {
                this.realQty = value;
            }
        }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sub_amt
        {
            get
            {
                return this.subAmt;
            }
            set
            {
                this.subAmt = value;
            }
        }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty
        {
            // Comes from the query already negated, so returns are zero or negative.
            get
            {
                return this.returnQty;
            }
            set
            {
                this.returnQty = value;
            }
        }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? return_amt
        {
            get
            {
                return this.returnAmt;
            }
            set
            {
                this.returnAmt = value;
            }
        }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty
        {
            // Gift quantity, with RI lines counted negative.
            get
            {
                return this.sendQty;
            }
            set
            {
                this.sendQty = value;
            }
        }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? send_amt
        {
            get
            {
                return this.sendAmt;
            }
            set
            {
                this.sendAmt = value;
            }
        }
        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? cost_amt
        {
            // Signed cost: SO adds and RI subtracts, using the sheet cost or the average cost as a
            // fallback.
            get
            {
                return this.costAmt;
            }
            set
            {
                this.costAmt = value;
            }
        }
        /// <summary>
        /// 毛利金额
        /// </summary>
        public decimal? avg_amt
        {
            // Gross margin amount: signed sub_amt minus the same cost used for cost_amt.
            get
            {
                return this.avgAmt;
            }
            set
            {
                this.avgAmt = value;
            }
        }
        /// <summary>
        /// 毛利%
        /// </summary>
        public decimal profit_per
        {
            // A ratio of avg_amt to SO sales amount, not multiplied by 100. It is not nullable, so
            // the query always supplies a value (0 when sales amount is 0).
            get
            {
                return this.profitPer;
            }
            set
            {
                this.profitPer = value;
            }
        }
    }
}
