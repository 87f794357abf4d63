/*
 * Shapes one order row for JSON output: a standalone class, not derived from
 * BaseBusinessMasterDTO, whose properties simply store and return private fields. The amount and
 * the dates are routed through custom converters, while the status, sync and remark values travel
 * as raw strings.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class DYKTOrderDTO
    {
        private String _sheet_no;
        /// <summary>
        /// A plain bool, not nullable: an order built without setting it, or deserialized from JSON
        /// that lacks the key, reads as false.
        /// </summary>
        private Boolean _approved;
        private String _branch_name;
        private String _d_branch_name;
        private String _sup_name;
        private Decimal? _sheet_amt;
        private String _oper_name;
        private Nullable<DateTime> _oper_date;
        private Nullable<DateTime> _valid_date;
        /// <summary>
        /// order_status and audit_status are strings, so callers compare any status codes as text;
        /// no enumeration constrains them here.
        /// </summary>
        private String _order_status;
        private String _confirm_manName;
        private String _memo;
        private String _audit_status;
        private String _is_syn;
        private String _syn_msg;
        private String _k3_no;

        public String sheet_no
        {
            get { return this._sheet_no; }
            set { this._sheet_no = value; }
        }
        public Boolean approved
        {
            get { return this._approved; }
            set { this._approved = value; }
        }
        public String branch_name
        {
            get { return this._branch_name; }
            set { this._branch_name = value; }
        }
        public String d_branch_name
        {
            get { return this._d_branch_name; }
            set { this._d_branch_name = value; }
        }
        public String sup_name {
            get { return this._sup_name; }
            set { this._sup_name = value; }
        }
        /// <summary>
        /// The amount goes through EvmetorDecimalConverter rather than Newtonsoft's default decimal
        /// handling; the property is nullable, so a missing amount is kept as null rather than
        /// zero.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Decimal? sheet_amt
        {
            get { return this._sheet_amt; }
            set { this._sheet_amt = value; }
        }
        public String oper_name
        {
            get { return this._oper_name; }
            set { this._oper_name = value; }
        }
        /// <summary>
        /// Both dates use the same EvmetorDateTimeConverter as DYKTMasterDTO.valid_date, so master
        /// and order dates serialize in one format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> oper_date
        {
            get { return this._oper_date; }
            set { this._oper_date = value; }
        }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> valid_date
        {
            get { return this._valid_date; }
            set { this._valid_date = value; }
        }
        public String order_status
        {
            get { return this._order_status; }
            set { this._order_status = value; }
        }
        public String confirm_manName
        {
            get { return this._confirm_manName; }
            set { this._confirm_manName = value; }
        }
        public String memo
        {
            get { return this._memo; }
            set { this._memo = value; }
        }
        public String audit_status
        {
            get { return this._audit_status; }
            set { this._audit_status = value; }
        }
        /// <summary>
        /// is_syn, syn_msg and k3_no are plain strings with no converter or default value; this
        /// class never sets them itself.
        /// </summary>
        public string is_syn
        {
            get { return this._is_syn; }
            set { this._is_syn = value; }
        }
        public string syn_msg
        {
            get { return this._syn_msg; }
            set { this._syn_msg = value; }
        }
        public string k3_no
        {
            get { return this._k3_no; }
            set { this._k3_no = value; }
        }
    }
}
