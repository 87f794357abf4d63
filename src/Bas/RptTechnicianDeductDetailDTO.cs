/*
 * Holds one row of the technician deduction detail report: branch, technician, customer, sheet and
 * server names, the operation date, the deduction amount and a memo. Each property name matches a
 * column in the query RptTechnicianDeductDetailAppService builds, and each property only passes
 * its private field through.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptTechnicianDeductDetailDTO : BaseReportDTO
    {
        private string _branch_no;
        private string _branch_name;
        private string _technician_no;
        private string _technician_name;
        private string _cust_no;
        private string _cust_name;
        private string _sheet_no;
        private string _server_name;
        /// <summary>
        /// oper_date receives the flow date or, when that is null, the sheet date, per the query's
        /// ISNULL.
        /// </summary>
        private DateTime? _oper_date;
        /// <summary>
        /// deduct_amt is nullable, so a row without an amount carries null rather than zero; the
        /// service's sum expression totals this column.
        /// </summary>
        private decimal? _deduct_amt;
        private string _memo;

        public string branch_no { get => _branch_no; set => _branch_no = value; }
        public string branch_name { get => _branch_name; set => _branch_name = value; }
        public string technician_no { get => _technician_no; set => _technician_no = value; }
        public string technician_name { get => _technician_name; set => _technician_name = value; }
        public string cust_no { get => _cust_no; set => _cust_no = value; }
        public string cust_name { get => _cust_name; set => _cust_name = value; }
        public string sheet_no { get => _sheet_no; set => _sheet_no = value; }
        public string server_name { get => _server_name; set => _server_name = value; }
        public DateTime? oper_date { get => _oper_date; set => _oper_date = value; }
        public decimal? deduct_amt { get => _deduct_amt; set => _deduct_amt = value; }
        public string memo { get => _memo; set => _memo = value; }
    }
}
