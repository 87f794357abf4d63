using System;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// A row of the sheet-number lists the distribution sheets pick their source sheet from: the sheet, its branches
    /// and supplier with their names, its state, and whether a sheet already names it as voucher.
    /// </summary>
    public class GARRITIXSheetNoDTO1
    {
        public DateTime? work_date { get; set; }

        public string sheet_no { get; set; }

        public string trans_no { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string d_branch_no { get; set; }

        public string d_branch_name { get; set; }

        public string supcust_no { get; set; }

        public string supply_name { get; set; }

        public decimal? sheet_amt { get; set; }

        public string order_status { get; set; }

        public string oper_id { get; set; }

        public DateTime? oper_date { get; set; }

        public string memo { get; set; }

        /// <summary>"1" when a sheet names this one as its voucher (引用), else "0"; Used_VoucherText says it in words.</summary>
        public string Used_Voucher { get; set; }

        public string Used_VoucherText { get; set; }
    }
}
