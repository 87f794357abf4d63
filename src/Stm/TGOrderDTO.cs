/*
 * Represents one row of a document list, independent of the business base classes, holding sheet
 * number, branch and supplier names, amount, operator, status, reason and audit fields. Properties
 * only read and write their backing fields, and only sheet_amt, oper_date and work_date carry
 * custom JSON converters.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using Newtonsoft.Json;
    using System;
    using EVMETOR.ESHOP5.Common;

    public class TGOrderDTO
    {
        private string _sheetNo;

        /// <summary>
        /// Non-nullable, so an unset row reports false and always serializes a value, unlike the
        /// nullable isStop on TGMasterDTO.
        /// </summary>
        private bool _approved;

        /// <summary>
        /// The branch has both a code and a name, while d_branch and the supplier carry only their
        /// names.
        /// </summary>
        private string _branchNo;

        private string _branchName;

        private string _dBranchName;

        private string _supName;

        private decimal? _sheetAmt;

        private string _operId;

        private string _operName;

        private DateTime? _operDate;

        private string _orderStatus;

        private string _confirmManName;

        private string _memo;

        private string _reasonNo;

        private string _reasonName;

        private string _auditStatus;

        private string _dbNo;

        private DateTime? _workDate;
        public string sheet_no
        {
            get { return _sheetNo;}
            set { _sheetNo = value; }
        }

        public bool approved
        {
            get { return _approved;} 
            set { _approved = value; }
        }

        public string branch_no
        {
            get { return _branchNo;}
            set { _branchNo = value; }
        }

        public string branch_name
        {
            get { return _branchName;}
            set { _branchName = value; }
        }

        public string d_branch_name
        {
            get { return _dBranchName;}
            set { _dBranchName = value; }
        }

        public string sup_name
        {
            get { return _supName;}
            set { _supName = value; }
        }
        /// <summary>
        /// TGQueryGridColumnCtrl adds the sheet_amt column only for OpBoth or OpIn rights; that
        /// choice does not clear this value, which is still serialized through
        /// EvmetorDecimalConverter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt
        {
            get { return _sheetAmt;}
            set { _sheetAmt = value; }
        }

        public string oper_id
        {
            get { return _operId;}
            set { _operId = value; }
        }

        public string oper_name
        {
            get { return _operName;}
            set { _operName = value; }
        }
        /// <summary>
        /// Uses the full date-time converter, whereas TGDetailDTO dates use the YMD converter.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get { return _operDate;}
            set { _operDate = value; }
        }

        public string order_status
        {
            get { return _orderStatus;}
            set { _orderStatus = value; }
        }

        /// <summary>
        /// Only the confirming person's name is held, with no matching code field.
        /// </summary>
        public string confirm_manName
        {
            get { return _confirmManName;}
            set { _confirmManName = value; }
        }

        public string memo
        {
            get { return _memo;}
            set { _memo = value; }
        }

        public string reason_no
        {
            get { return _reasonNo;}
            set { _reasonNo = value; }
        }

        public string reason_name
        {
            get { return _reasonName;}
            set { _reasonName = value; }
        }

        public string audit_status
        {
            get { return _auditStatus;}
            set { _auditStatus = value; }
        }

        public string db_no
        {
            get { return _dbNo;}
            set { _dbNo = value; }
        }
        /// <summary>
        /// Also formatted by EvmetorDateTimeConverter, so both dates in this class share one wire
        /// format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date
        {
            get { return _workDate; }
            set { _workDate = value; }
        }
    }
}
