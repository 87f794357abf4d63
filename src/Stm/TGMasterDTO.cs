/*
 * Carries the header of a business document on top of the inherited master fields: supplier,
 * branch and d_branch, order person, two separate approval records, voucher, reason and audit
 * status. Each property only reads and writes its own backing field, so codes and their display
 * names are stored independently, and setting one never updates the other. No property carries a
 * JsonConverter attribute, so every value, including the dates, uses Newtonsoft's default
 * formatting.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using Newtonsoft.Json;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using System;

    public class TGMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// Nullable, so a null (not supplied) value is kept apart from an explicit false.
        /// </summary>
        private bool? _isStop;

        private string _supNo;

        private string _supName;

        private string _branchNo;

        private string _dBranchNo;

        private string _dBranchName;

        private string _branchName;

        private string _orderMan;

        private string _orderManName;

        /// <summary>
        /// The other_appr_* and area_appr_* groups each keep a flag, a person code, that person's
        /// name and a date; the two groups are independent, and nothing in this class ties a flag
        /// to its date.
        /// </summary>
        private string _otherApprFlag;

        private string _otherApprMan;

        private string _otherApprManName;

        /// <summary>
        /// This date and area_appr_date therefore have a different wire format from the dates in
        /// TGOrderDTO, which go through EvmetorDateTimeConverter.
        /// </summary>
        private DateTime? _otherApprDate;

        private string _areaApprFlag;

        private string _areaApprMan;

        private string _areaApprManName;

        private DateTime? _areaApprDate;

        private string _voucherNo;

        /// <summary>
        /// db_no, reason_no, reason_name and audit_status match same-named properties on
        /// TGOrderDTO, so a header and its list row can carry the same values; this class does no
        /// copying between them.
        /// </summary>
        private string _dbNo;
        private string _reasonNo;
        private string _reasonName;
        /// <summary>
        /// audit_status is free text; this class defines no allowed values for it.
        /// </summary>
        private string _auditStatus;

        public bool? isStop
        {
            get { return _isStop; } 
            set { _isStop = value; } 
        }

        public string sup_no
        {
            get { return _supNo; } 
            set { _supNo = value; } 
        }

        public string sup_name
        {
            get { return _supName; } 
            set { _supName = value; } 
        }

        public string branch_no
        {
            get { return _branchNo; } 
            set { _branchNo = value; } 
        }

        public string d_branch_no
        {
            get { return _dBranchNo; } 
            set { _dBranchNo = value; } 
        }

        public string d_branch_name
        {
            get { return _dBranchName; } 
            set { _dBranchName = value; } 
        }

        public string branch_name
        {
            get { return _branchName; } 
            set { _branchName = value; } 
        }

        public string order_man
        {
            get { return _orderMan; } 
            set { _orderMan = value; } 
        }

        public string order_manName
        {
            get { return _orderManName; } 
            set { _orderManName = value; } 
        }

        public string other_appr_flag
        {
            get { return _otherApprFlag; } 
            set { _otherApprFlag = value; } 
        }

        public string other_appr_man
        {
            get { return _otherApprMan; } 
            set { _otherApprMan = value; } 
        }

        public string other_appr_manName
        {
            get { return _otherApprManName; } 
            set { _otherApprManName = value; } 
        }

        public DateTime? other_appr_date
        {
            get { return _otherApprDate; } 
            set { _otherApprDate = value; } 
        }

        public string area_appr_flag
        {
            get { return _areaApprFlag; } 
            set { _areaApprFlag = value; } 
        }

        public string area_appr_man
        {
            get { return _areaApprMan; } 
            set { _areaApprMan = value; } 
        }

        public string area_appr_manName
        {
            get { return _areaApprManName; } 
            set { _areaApprManName = value; } 
        }

        public DateTime? area_appr_date
        {
            get { return _areaApprDate; }
            set { _areaApprDate = value; }
        }

        public string voucher_no
        {
            get { return _voucherNo; }
            set { _voucherNo = value; }
        }

        public string db_no
        {
            get { return _dbNo;} 
            set { _dbNo = value; }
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
    }
}
