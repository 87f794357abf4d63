/*
 * Holds one row of the wholesale sheet list report. Each property is named after a column alias
 * selected by RptWholesaleQueryAppService.GetSqlString, so values line up by name. The backing
 * fields are plain, with no validation or conversion.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// sheet_amt and oper_date are nullable so rows with missing values can be held; approved,
    /// audit_status and delivery_status are kept as strings.
    /// </summary>
    public class RptWholesaleQueryDTO : BaseReportDTO
    {
        private string _sheet_no;
        private string _approved;
        private string _branch_name;
        private string _sup_name;
        /// <summary>
        /// Summed into the totals row by GetSumSqlString.
        /// </summary>
        private decimal? _sheet_amt;
        private string _oper_name;
        private DateTime? _oper_date;
        /// <summary>
        /// Comes from the confirming operator, which is the same source the query uses for
        /// oper_name.
        /// </summary>
        private string _confirm_manName;
        /// <summary>
        /// No column of the wholesale list query is aliased order_status.
        /// </summary>
        private string _order_status;
        private string _memo;
        private string _audit_status;
        /// <summary>
        /// The query shows a null delivery status as 0; the totals row built from GetSumSqlString
        /// carries '-1' here and in approved.
        /// </summary>
        private string _delivery_status;

        public string sheet_no
        {
            get
            {
                return _sheet_no;
            }
            set
            {
                _sheet_no = value;
            }
        }
        public string approved {
            get {
                return _approved;
            }
            set {
                _approved = value;
            }
        }
        public string branch_name
        {
            get
            {
                return _branch_name;
            }
            set
            {
                _branch_name = value;
            }
        }
        public string sup_name
        {
            get
            {
                return _sup_name;
            }
            set
            {
                _sup_name = value;
            }
        }
        public decimal? sheet_amt
        {
            get
            {
                return _sheet_amt;
            }
            set
            {
                _sheet_amt = value;
            }
        }
        public string oper_name
        {
            get
            {
                return _oper_name;
            }
            set
            {
                _oper_name = value;
            }
        }
        public DateTime? oper_date
        {
            get
            {
                return _oper_date;
            }
            set
            {
                _oper_date = value;
            }
        }
        public string confirm_manName
        {
            get
            {
                return _confirm_manName;
            }
            set
            {
                _confirm_manName = value;
            }
        }
        /// <summary>
        /// Not among the columns selected by RptWholesaleQueryAppService.GetSqlString.
        /// </summary>
        public string order_status
        {
            get
            {
                return _order_status;
            }
            set
            {
                _order_status = value;
            }
        }
        public string memo
        {
            get
            {
                return _memo;
            }
            set
            {
                _memo = value;
            }
        }
        public string audit_status
        {
            get
            {
                return _audit_status;
            }
            set
            {
                _audit_status = value;
            }
        }
        /// <summary>
        /// BatchDeliverStatus writes the database column behind this value.
        /// </summary>
        public string delivery_status
        {
            get
            {
                return _delivery_status;
            }
            set
            {
                _delivery_status = value;
            }
        }
    }
}
