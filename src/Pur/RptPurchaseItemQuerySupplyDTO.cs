/*
 * Holds one row of a purchase report keyed by supplier number and name. Each row carries purchase,
 * return and gift quantities and amounts, taxed and untaxed costs, cost difference, net quantity
 * and cost, and sale-price amount. Numeric fields are nullable decimals, so a NULL column maps to
 * null rather than zero.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptPurchaseItemQuerySupplyDTO : BaseReportDTO
    {
        public string supcust_no { get; set; }// 供应商编码

        public string sup_name { get; set; }// 供应商名称

        public Nullable<decimal> pi_qty { get; set; }// 采购数量

        public Nullable<decimal> return_qty { get; set; }// 退货数量

        public Nullable<decimal> pi_amt { get; set; }// 采购金额

        public Nullable<decimal> return_amt { get; set; }// 退货金额

        public Nullable<decimal> give_qty { get; set; }// 赠送数量

        public Nullable<decimal> sub_amt_tax { get; set; }// 含税成本

        public Nullable<decimal> sub_amt_notax { get; set; }// 不税成本

        public Nullable<decimal> plus_amt { get; set; }// 成本差额

        public Nullable<decimal> sub_qty { get; set; }// 实进数量

        public Nullable<decimal> sub_amt { get; set; }// 实进成本

        public Nullable<decimal> sale_amt { get; set; }// 售价金额

        public Nullable<decimal> tax { get; set; }

    }
}
