/*
 * Carries a master record between the application layer and JSON clients: each value sits in a
 * private backing field exposed by a plain get/set property, with no validation or derived values.
 * It extends BaseBusinessMasterDTO, so inherited members travel alongside these. Only valid_date
 * has a custom JSON converter; every other property here serializes with Newtonsoft's default
 * handling.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class DYKTMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 是否停用
        /// </summary>
        private Nullable<Boolean> _isStop;

        /// <summary>
        /// （必填）
        /// 供应商代码
        /// </summary>
        private String _sup_no;

        /// <summary>
        /// （必填）
        /// 供应商名称
        /// </summary>
        private String _sup_name;

        /// <summary>
        ///（必填）
        ///订货机构代码
        /// </summary>
        private String _branch_no;

        /// <summary>
        /// The fields marked required above carry no check in this class; every setter accepts null
        /// or empty strings, so any enforcement has to happen where the DTO is consumed.
        /// </summary>
        private String _d_branch_no;

        private String _d_branch_name;

        private String _branch_name;

        /// <summary>
        /// Nullable, so an absent date stays null instead of defaulting to DateTime.MinValue.
        /// </summary>
        private Nullable<DateTime> _valid_date;
        private String _order_man;
        private String _order_manName;
        private String _order_status;
        private String _audit_status;
        private Decimal? _credit_amt;
        private String _branch_credit;
        private String _ubranch_type;

        public Nullable<Boolean> isStop
        {
            get { return this._isStop; }
            set { this._isStop = value; }
        }
        public String sup_no
        {
            get { return this._sup_no; }
            set { this._sup_no = value; }
        }
        public String sup_name
        {
            get { return this._sup_name; }
            set { this._sup_name = value; }
        }
        public String branch_no
        {
            get { return this._branch_no; }
            set { this._branch_no = value; }
        }
        public String d_branch_no
        {
            get { return this._d_branch_no; }
            set { this._d_branch_no = value; }
        }
        public String d_branch_name
        {
            get { return this._d_branch_name; }
            set { this._d_branch_name = value; }
        }
        public String branch_name
        {
            get { return this._branch_name; }
            set { this._branch_name = value; }
        }
        /// <summary>
        /// Reads and writes valid_date through EvmetorDateTimeConverter, so its JSON format follows
        /// that converter rather than Newtonsoft's default; DYKTOrderDTO applies the same converter
        /// to its dates.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> valid_date
        {
            get { return this._valid_date; }
            set { this._valid_date = value; }
        }
        public String order_man
        {
            get { return this._order_man; }
            set { this._order_man = value; }
        }
        public String order_manName
        {
            get { return this._order_manName; }
            set { this._order_manName = value; }
        }
        public String order_status
        {
            get { return this._order_status; }
            set { this._order_status = value; }
        }
        public String audit_status
        {
            get { return this._audit_status; }
            set { this._audit_status = value; }
        }
        /// <summary>
        /// These three use expression-bodied accessors but behave like the block-bodied properties
        /// above. credit_amt is nullable, while branch_credit is held as text and is never parsed
        /// into a number here.
        /// </summary>
        public Decimal? credit_amt { get => _credit_amt; set => _credit_amt = value; }
        public string branch_credit { get => _branch_credit; set => _branch_credit = value; }
        public string ubranch_type { get => _ubranch_type; set => _ubranch_type = value; }
    }
}
