/*
 * Defines the row shapes for the material-requisition (领料) reports, one class per grouping: by
 * operator, by bill, by item detail, by category and by item. Every class derives from
 * BaseReportDTO and only carries values. None has methods or shared state, so the query that fills
 * them decides what each field holds. Quantities, amounts and dates are nullable, so a row can
 * show a missing value as null instead of zero or a default date. The bill and detail rows add a
 * read-only approve_text that turns the stored approve_flag into display text each time it is
 * read.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 制作领料单(按操作员统计)
    /// </summary>
    public class MBRptQueryByOperDTO:BaseReportDTO
    {
         
        /// <summary>制单号</summary>
        public string sheet_no { get; set; }
        /// <summary>门店号</summary>
        public string branch_no { get; set; }
        /// <summary>门店名称</summary>
        public string branch_name { get; set; }
        /// <summary>经手人代码</summary>
        public string order_man { get; set; }
        /// <summary>经手人姓名</summary>
        public string order_name { get; set; }
        /// <summary>出品数量</summary>
        public decimal? sheet_qty { get; set; }
        /// <summary>成本金额</summary>
        public decimal? sheet_amt { get; set; }
        /// <summary>销售金额</summary>
        public decimal? sheet_saleamt { get; set; }
        /// <summary>操作时间</summary>
        public DateTime? oper_date { get; set; }
        /// <summary>业务时间</summary>
        public DateTime? work_date { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
    }

    /// <summary>
    /// 制做领料（按单据统计）
    /// </summary>
    public class MBRptQueryByBillDTO:BaseReportDTO
    {
        /// <summary>制单号</summary>
        public string sheet_no { get; set; }
        /// <summary>门店号</summary>
        public string branch_no { get; set; }
        /// <summary>门店名称</summary>
        public string branch_name { get; set; }
        /// <summary>操作时间</summary>
        public DateTime? oper_date { get; set; }
        /// <summary>业务时间</summary>
        public DateTime? work_date { get; set; }
        /// <summary>出品数量</summary>
        public decimal? sheet_qty { get; set; }
        /// <summary>成本金额</summary>
        public decimal? sheet_amt { get; set; }
        /// <summary>销售金额</summary>
        public decimal? sheet_saleamt { get; set; }
        /// <summary>经手人姓名</summary>
        public string order_name { get; set; }
        /// <summary>操作员</summary>
        public string oper_id { get; set; }
        /// <summary>操作员姓名</summary>
        public string oper_name { get; set; }
        /// <summary>审核人</summary>
        public string confirm_man { get; set; }
        /// <summary>审核人姓名</summary>
        public string confirm_name { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>审核标志</summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// Computed on every read from approve_flag and has no setter, so it cannot be assigned and
        /// always follows the current flag; to change what a row shows, set approve_flag instead.
        /// </summary>
        public string approve_text
        {
            get
            {
                // The match is an exact, case-sensitive string comparison, so only the
                // one-character value "1" counts as approved; null, empty, "0" or a padded value
                // such as "1 " all fall through to the else branch.
                if (!string.IsNullOrEmpty(approve_flag) && approve_flag == "1")
                {
                    // Display text meaning approved, returned only for a flag of exactly "1".
                    return "已审批";
                }
                else
                {
                    // Any other flag, including null, yields the not-approved text, so rows
                    // without approval data show as unapproved rather than blank.
                    return "未审批";
                }
            }
        }
    }

    /// <summary>
    /// 领料分析按商品明细
    /// </summary>
    public class MBRptQueryByDetailDTO : BaseReportDTO
    {
        /// <summary>领用单号</summary>
        public string sheet_no { get; set; }
        /// <summary>门店号</summary>
        public string branch_no { get; set; }
        /// <summary>门店名称</summary>
        public string branch_name { get; set; }
        /// <summary>操作时间</summary>
        public DateTime? oper_date { get; set; }
        /// <summary>业务时间</summary>
        public DateTime? work_date { get; set; }
        /// <summary>类别编码</summary>
        public string item_clsno { get; set; }
        /// <summary>类别名称</summary>
        public string item_clsname { get; set; }
        /// <summary>商品代码</summary>
        public string item_no { get; set; }
        /// <summary>商品名称</summary>
        public string item_name { get; set; }
        /// <summary>商品数量</summary>
        public decimal? real_qty { get; set; }
        /// <summary>批发价（含税）</summary>
        public decimal? valid_price { get; set; }
        /// <summary>批发金额（含税）</summary>
        public decimal? valid_money { get; set; }
        /// <summary>零售价</summary>
        public decimal? sale_price { get; set; }
        /// <summary>零售总金额</summary>
        public decimal? sale_money { get; set; }
        /// <summary>备注</summary>
        public string memo { get; set; }
        /// <summary>税率</summary>
        public decimal? tax { get; set; }
        /// <summary>审核标志</summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// Same rule and same literals as the bill row's approve_text, written out again here;
        /// changing the display text or which flag value means approved has to be done in both
        /// classes to keep the two reports consistent.
        /// </summary>
        public string approve_text
        {
            get
            {
                // Example: approve_flag "1" gives 已审批, while "0", "" or null give 未审批.
                if (!string.IsNullOrEmpty(approve_flag) && approve_flag == "1")
                {
                    return "已审批";
                }
                else
                {
                    return "未审批";
                }
            }
        }
        /// <summary>成本价</summary>
        public decimal? avg_cost { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }
    }

    /// <summary>
    /// 领料统计按类别
    /// </summary>
    public class MBRptQueryByClassDTO : BaseReportDTO
    {
        /// <summary>类别编码</summary>
        public string item_clsno { get; set; }
        /// <summary>类别名称</summary>
        public string item_clsname { get; set; }
        /// <summary>商品数量</summary>
        public decimal? real_qty { get; set; }
        /// <summary>批发金额</summary>
        public decimal? mrin_money { get; set; }

        /// <summary>销售金额</summary>
        public decimal? msale_money { get; set; }
        /// <summary>销售税额</summary>
        public decimal? tax_money { get; set; }
        /// <summary>不含税销售金额</summary>
        public decimal? NoTax_money { get; set; }
    }

    /// <summary>
    /// 领料统计（按商品）
    /// </summary>
    public class MBRptQueryByItemDTO : BaseReportDTO
    {
        /// <summary>类别编码</summary>
        public string item_clsno { get; set; }
        /// <summary>类别名称</summary>
        public string item_clsname { get; set; }
        /// <summary>商品代码</summary>
        public string item_no { get; set; }
        /// <summary>辅助单号</summary>
        public string item_subno { get; set; }
        /// <summary>商品名称</summary>
        public string item_name { get; set; }
        /// <summary>商品数量</summary>
        public decimal? real_qty { get; set; }
        /// <summary>批发金额</summary>
        public decimal? mrin_money { get; set; }
        /// <summary>零售价</summary>
        public decimal? sale_price { get; set; }
        /// <summary>销售金额</summary>
        public decimal? sale_money { get; set; }
        /// <summary>销售税额</summary>
        public decimal? tax_money { get; set; }

        /// <summary>
        /// Carries no doc comment; the property of the same name in MBRptQueryByDetailDTO is
        /// documented as a tax rate (税率), distinct from the tax_money amount on this row.
        /// </summary>
        public decimal? tax { get; set; }

    }
}
