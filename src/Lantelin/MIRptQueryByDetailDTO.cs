/*
 * Holds one row of the MI detail report and derives a display label from the approval flag.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MIRptQueryByDetailDTO : BaseReportDTO
    {
        public string sheet_no { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }

        public string approve_flag { get; set; }

        public string comb_item_no { get; set; }
        public string comb_item_name { get; set; }
        public decimal? com_item_qty { get; set; }
        /// <summary>
        /// Filled from the sheet master's price column, which the query aliases as com_price.
        /// </summary>
        public decimal? com_price { get; set; }
        public decimal? com_amt { get; set; }
        public decimal? com_sale_amt { get; set; }
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? valid_price { get; set; }
        public decimal? sub_amt { get; set; }
        public decimal? sale_amt { get; set; }
        public DateTime? oper_date { get; set; }
        public DateTime? work_date { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public string confirm_man { get; set; }
        public string confirm_name { get; set; }
        public string memo { get; set; }

        /// <summary>
        /// Read-only and computed on each access. Only an approve_flag of exactly "1" gives the
        /// approved label; null, empty or any other value, such as "0" or " 1", gives the
        /// not-approved label.
        /// </summary>
        public string approve_text {
            get {
                if (!string.IsNullOrEmpty(approve_flag))
                {
                    if (approve_flag == "1")
                    {
                        return "已审批";
                    }

                }
     
             return "未审批";
               
            }
        }

       
    }
}
