/*
 * Carries one row of a per-branch delivery profit report, with outgoing quantity, cost, sales,
 * gross profit and margin figures, plus incoming quantity and amount. It inherits BaseReportDTO,
 * so whatever that base class defines for report rows also applies here.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Every figure is a nullable decimal, so a branch with no outgoing or no incoming movement can
    /// hold null in those fields instead of zero.
    /// </summary>
    public class RptDeliveryProfitBranchDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 门店/总部编号
        /// </summary>
        public string branch_no
        {
            get;
            set;
        }

        /// <summary>
        /// 门店/总部名称
        /// </summary>
        public string branch_name
        {
            get;
            set;
        }

        /// <summary>
        /// 配出数量
        /// </summary>
        public Nullable<decimal> mo_qty
        {
            get;
            set;
        }

        /// <summary>
        /// 配出成料金额
        /// </summary>
        public Nullable<decimal> mo_costamt
        {
            get;
            set;
        }

        /// <summary>
        /// 配出销售金额
        /// </summary>
        public Nullable<decimal> mo_amt
        {
            get;
            set;
        }

        /// <summary>
        /// 配出毛利金额
        /// </summary>
        public Nullable<decimal> mo_costprofit
        {
            get;
            set;
        }

        /// <summary>
        /// 配出毛利率(%)
        /// </summary>
        public Nullable<decimal> mo_costrate
        {
            get;
            set;
        }

        /// <summary>
        /// 配入数量
        /// </summary>
        public Nullable<decimal> mi_qty
        {
            get;
            set;
        }

        /// <summary>
        /// 配入金额
        /// </summary>
        public Nullable<decimal> mi_amt
        {
            get;
            set;
        }

    }
}
