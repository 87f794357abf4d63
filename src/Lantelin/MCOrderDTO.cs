/*
 * Carries a flat summary of one sheet for JSON output: number, approval, warehouses, supplier,
 * amount, operator, dates, status and audit fields, memo, reason and a linked document number. It
 * stands alone without a base type and holds no logic. Json.NET routes sheet_amt through
 * EvmetorDecimalConverter and both date fields through EvmetorDateTimeConverter; every other
 * property uses default serialization.
 */
using Newtonsoft.Json;using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCOrderDTO
    {
        private string _sheetNo;
        public string sheet_no
        {
            get { return _sheetNo; }
            set { _sheetNo = value; }
        }

        /// <summary>
        /// approved is a plain bool, so an unset value reads as false, unlike the nullable fields
        /// that can report missing data.
        /// </summary>
        private bool _approved;
        public bool approved
        {
            get { return _approved; }
            set { _approved = value; }
        }

        private string _branchNo;
        public string branch_no
        {
            get { return _branchNo; }
            set { _branchNo = value; }
        }

        private string _branchName;
        public string branch_name
        {
            get { return _branchName; }
            set { _branchName = value; }
        }

        private string _bomBranchNo;
        public string bom_branch_no
        {
            get { return _bomBranchNo; }
            set { _bomBranchNo = value; }
        }

        private string _bomBranchName;
        public string bom_branch_name
        {
            get { return _bomBranchName; }
            set { _bomBranchName = value; }
        }

        private string _supName;
        public string sup_name
        {
            get { return _supName; }
            set { _supName = value; }
        }

        /// <summary>
        /// sheet_amt is nullable; null means no amount, distinct from a zero total.
        /// </summary>
        private decimal? _sheetAmt;
        /// <summary>
        /// EvmetorDecimalConverter sets the number format used for sheet_amt in JSON.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt
        {
            get { return _sheetAmt; }
            set { _sheetAmt = value; }
        }

        /// <summary>
        /// oper_id and oper_name are independent strings; nothing here looks the name up from the
        /// id.
        /// </summary>
        private string _operId;
        public string oper_id
        {
            get { return _operId; }
            set { _operId = value; }
        }

        private string _operName;
        public string oper_name
        {
            get { return _operName; }
            set { _operName = value; }
        }

        private DateTime? _operDate;
        /// <summary>
        /// EvmetorDateTimeConverter sets the date format used for oper_date and work_date, so a
        /// client parsing them must expect that format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get { return _operDate; }
            set { _operDate = value; }
        }

        /// <summary>
        /// order_status and audit_status are separate free-text strings; this class enforces no
        /// values and no relationship between them and approved.
        /// </summary>
        private string _orderStatus;
        public string order_status
        {
            get { return _orderStatus; }
            set { _orderStatus = value; }
        }

        /// <summary>
        /// Only the confirming person's name is kept; there is no matching id field.
        /// </summary>
        private string _confirmManName;
        public string confirm_manName
        {
            get { return _confirmManName; }
            set { _confirmManName = value; }
        }

        private string _memo;
        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

        /// <summary>
        /// reason_no and reason_name are set independently, so a code and its name can drift apart.
        /// </summary>
        private string _reasonNo;
        /// <summary>
        /// 报损原因
        /// </summary>
        public string reason_no
        {
            get { return _reasonNo; }
            set { _reasonNo = value; }
        }

        private string _reasonName;
        /// <summary>
        /// 报损原因
        /// </summary>
        public string reason_name
        {
            get { return _reasonName; }
            set { _reasonName = value; }
        }

        private string _auditStatus;
        public string audit_status
        {
            get { return _auditStatus; }
            set { _auditStatus = value; }
        }

        /// <summary>
        /// db_no is only stored; no lookup of the linked document happens here.
        /// </summary>
        private string _dbNo;
        /// <summary>
        /// 平移单号
        /// </summary>
        public string db_no
        {
            get { return _dbNo; }
            set { _dbNo = value; }
        }
        /// <summary>
        /// work_date is nullable, so null means no working date was assigned.
        /// </summary>
        private DateTime? _workDate;
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date
        {
            get { return _workDate; }
            set { _workDate = value; }
        }
    }
}
