/*
 * Holds one row of the MI per-bill report. Its property names mirror the column aliases of the
 * query in MIRptQueryByBillAppService, and approve_text adds a display label derived from
 * approve_flag. The numeric and date fields are nullable to match columns that can come back NULL,
 * such as com_sale_amt when no branch price exists.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MIRptQueryByBillDTO : BaseReportDTO
    {
        public string sheet_no { get; set; }
        
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string approve_flag { get; set; }

        /// <summary>
        /// Computed on every read: only the exact value "1" gives the approved label. Null, empty,
        /// "0" or any other text gives the not-approved label.
        /// </summary>
        public string approve_text
        {
            get
            {
                if (!String.IsNullOrEmpty(this.approve_flag) && this.approve_flag == "1")
                {
                    return "已审批";
                }
                else
                {
                    return "未审批";
                }
            }
        }


        public string item_no { get; set; }

        public string item_name { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? price { get; set; }

        public decimal? dc_amt { get; set; }

        public decimal? sale_amt { get; set; }

        public string comb_item_no { get; set; }

        public string comb_item_name { get; set; }

        public decimal? com_item_qty { get; set; }

        public decimal? com_price { get; set; }

        public decimal? com_amt { get; set; }

        public decimal? com_sale_amt { get; set; }

        public DateTime? oper_date { get; set; }

        public DateTime? work_date { get; set; }

        public string order_name { get; set; }

        public string oper_id { get; set; }

        public string oper_name { get; set; }

        public string confirm_man { get; set; }

        public string confirm_name { get; set; }

        public string memo { get; set; }
    }
}
