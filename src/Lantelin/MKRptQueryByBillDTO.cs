/*
 * Holds one row of a sheet-level report: sheet number, branch, operation and work dates, quantity
 * and amount totals, operator and confirmer, memo and approval flag. Each stored value is a plain
 * nullable field behind a get/set property, so a row can be filled from query results that leave
 * columns empty. approve_text adds a read-only label computed from approve_flag.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MKRptQueryByBillDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// These strings stay null when no value is set; nothing here trims or validates them.
        /// </summary>
        private string _sheet_no;
        private string _branch_no;
        private string _branch_name;
        private DateTime? _oper_date;
        private DateTime? _work_date;
        /// <summary>
        /// The quantity and amounts are decimal? so that a NULL total stays null instead of
        /// becoming zero.
        /// </summary>
        private decimal? _sheet_qty;
        private decimal? _sheet_amt;
        private decimal? _sheet_saleamt;
        private string _order_name;
        private string _oper_id;
        private string _oper_name;
        private string _confirm_man;
        private string _confirm_name;
        private string _memo;
        private string _approve_flag;

        public string sheet_no
        {
            get { return _sheet_no; }
            set { _sheet_no = value; }
        }

        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        public DateTime? oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        public DateTime? work_date
        {
            get { return _work_date; }
            set { _work_date = value; }
        }

        public decimal? sheet_qty
        {
            get { return _sheet_qty; }
            set { _sheet_qty = value; }
        }

        public decimal? sheet_amt
        {
            get { return _sheet_amt; }
            set { _sheet_amt = value; }
        }

        public decimal? sheet_saleamt
        {
            get { return _sheet_saleamt; }
            set { _sheet_saleamt = value; }
        }

        public string order_name
        {
            get { return _order_name; }
            set { _order_name = value; }
        }

        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }

        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }

        public string confirm_man
        {
            get { return _confirm_man; }
            set { _confirm_man = value; }
        }

        public string confirm_name
        {
            get { return _confirm_name; }
            set { _confirm_name = value; }
        }

        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

        public string approve_flag
        {
            get { return _approve_flag; }
            set { _approve_flag = value; }
        }


        /// <summary>
        /// Has no setter and is recomputed on each read from approve_flag, so it follows any later
        /// change to that flag.
        /// </summary>
        public string approve_text
        {
            get
            {
                // Only the exact string "1" counts as approved. Null, empty, "0" or a padded value
                // such as "1 " all fall to the not-approved label, so a padded value from a
                // fixed-width column would read as not approved.
                if (!String.IsNullOrEmpty(_approve_flag) && _approve_flag == "1")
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
