using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// One row of the customer sales report by top-level category (RptCustSaleQueryCusBigCls): sales, returns, free goods,
    /// cost and margin of approved SO/RI sheets per customer and two-character category. Names follow the query's aliases.
    /// </summary>
    public class RptCustSaleQueryCusClsDTO : BaseReportDTO
    {
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? sml_qty { get; set; }
        public decimal? return_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sml_amt { get; set; }
        public decimal? return_amt { get; set; }
        public decimal? send_qty { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? cost_amt { get; set; }
        public decimal? avg_amt { get; set; }
        /// <summary>不含税售价金额</summary>
        public decimal? sub_amt_tax { get; set; }
        public decimal? profit_per { get; set; }
        /// <summary>税额</summary>
        public decimal? tax_amt { get; set; }
    }

    /// <summary>
    /// One row of the customer sales detail (RptCustSaleQueryDetail): per customer, item, price, tax, barcode and dates,
    /// the sold, returned and free quantities and amounts, cost, margin and tax of approved SO/RI sheets.
    /// </summary>
    public class RptCustSaleQueryDetailDTO : BaseReportDTO
    {
        public string supcust_no { get; set; }
        public decimal? sale_tax { get; set; }
        public string sup_name { get; set; }
        public string supcust_clsno { get; set; }
        public string supclsno_name { get; set; }
        public string item_no { get; set; }
        public decimal? valid_price { get; set; }
        /// <summary>件价: the price times the purchase spec.</summary>
        public decimal? com_price { get; set; }
        public decimal? tax { get; set; }
        public string item_name { get; set; }
        public string item_subno { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? sml_qty { get; set; }
        public decimal? return_qty { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sml_amt { get; set; }
        public decimal? return_amt { get; set; }
        public decimal? send_qty { get; set; }
        public decimal? send_amt { get; set; }
        public decimal? sub_amt_tax { get; set; }
        public decimal? cost_amt { get; set; }
        public decimal? avg_amt { get; set; }
        public decimal? tax_amt { get; set; }
        public decimal? profit_per { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string item_barcode { get; set; }
        public string produce_date { get; set; }
        public string valid_date { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        /// <summary>The item's main supplier (the branch's own, else the item's).</summary>
        public string main_supcust { get; set; }
        /// <summary>The main supplier's name, or '****' where supplier names are hidden from the branch.</summary>
        public string supcust_name { get; set; }
    }

    /// <summary>One terminated wholesale order (RptStopOrderQuery: order_status '3' of the SS orders).</summary>
    public class RptStopOrderQueryDTO : BaseReportDTO
    {
        public string sheet_no { get; set; }
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string order_man { get; set; }
        public string order_manname { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manname { get; set; }
        public DateTime? valid_date { get; set; }
        public DateTime? oper_date { get; set; }
        public DateTime? work_date { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string approve_flag { get; set; }
        public decimal? sheet_amt { get; set; }
        /// <summary>The order status as its label (订单终止 for these rows).</summary>
        public string order_status { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// One line of an approved wholesale order (WsmOrderStatus, trans_no 'SS'): ordered, delivered and outstanding
    /// quantities and amounts, the completion rate and whether the order is still valid.
    /// </summary>
    public class WsmOrderStatusDTO : BaseReportDTO
    {
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sheet_no { get; set; }
        public string order_status { get; set; }
        public DateTime? valid_date { get; set; }
        /// <summary>有效 or 过期.</summary>
        public string valid_flag { get; set; }
        public string supcust_no { get; set; }
        public string supcust_name { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? send_qty { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? unreal_qty { get; set; }
        public decimal? unreal_amt { get; set; }
        public decimal? complete_rate { get; set; }
        public DateTime? time { get; set; }
        public string pro_code1 { get; set; }
        public string pro_code2 { get; set; }
        public string pro_code3 { get; set; }
        public string pro_code4 { get; set; }
        public string pro_code5 { get; set; }
        public string pro_code6 { get; set; }
        public string pro_code7 { get; set; }
        public string pro_code8 { get; set; }
        public string pro_code9 { get; set; }
    }
}
