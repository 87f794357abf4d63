/*
 * Holds one row of a per-sheet report: sheet number, branch, dates, quantity and amount totals,
 * the people who made, handled and confirmed the sheet, a memo and its approval flag. The only
 * logic is approve_text, which turns approve_flag into a display label.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoBackRptQueryByBillDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }
        
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 营业日期
        /// </summary>
        public DateTime? work_date { get; set; }

     
        /// <summary>
        /// 单据数量
        /// </summary>
        public decimal? sheet_qty { get; set; }

        /// <summary>
        /// 单据金额
        /// </summary>
        public decimal? sheet_amt { get; set; }

        /// <summary>
        /// 单据售价金额
        /// </summary>
        public decimal? sheet_saleamt { get; set; }

        /// <summary>
        /// 制单人
        /// </summary>
        public string order_name { get; set; }

        /// <summary>
        /// 经办人
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// Display name paired with oper_id.
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// Display name paired with confirm_man.
        /// </summary>
        public string confirm_name { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// Raw approval flag, compared as a string, so it must hold "1" exactly to count as
        /// approved.
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// Read-only label: only the exact string "1" yields 已审批; null, empty, "0", " 1" or any
        /// other value yields 未审批.
        /// </summary>
        public string approve_text {
            get {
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
    }
}
