/*
 * Holds the header of a document as plain get/set properties over private backing fields, adding
 * branch, sheet-number, type, operator, audit, stop and purchase-sheet details to what
 * BaseBusinessMasterDTO already supplies. Each setter stores its value as given and each getter
 * returns it unchanged, so nothing here checks, trims or derives a value. Confirmation and stop
 * dates are nullable, so they can be left unset, while the start and end dates always hold a
 * value.
 */
namespace EVMETOR.ESHOP5.Application.Prc
{
    using EVMETOR.ESHOP5.Application.Core;
    using System;

    /// <summary>
    /// No property reads or writes another, so callers may fill them in any order and any
    /// combination.
    /// </summary>
    public class DMMasterDTO : BaseBusinessMasterDTO
    {
            /// <summary>
            /// 门店编码
            /// </summary>
            private string _branch_no;
            /// <summary>
            /// 单据号码
            /// </summary>
            private string _trans_no;
            /// <summary>
            /// 类型
            /// </summary>
            private string _vip_type;
            /// <summary>
            /// 录入员
            /// </summary>
            private string _oper_man;
            /// <summary>
            /// 审核日期
            /// </summary>
            private DateTime? _confirm_date;
            /// <summary>
            /// 开始日期
            /// </summary>
            private DateTime _start_date;
            /// <summary>
            /// 结束日期
            /// </summary>
            private DateTime _end_date;
            /// <summary>
            /// 终止日期
            /// </summary>
            private DateTime? _stop_date;
            /// <summary>
            /// 终止人
            /// </summary>
            private string _stop_man;
            /// <summary>
            /// 审核状态
            /// </summary>
            private string _audit_status;
            /// <summary>
            /// 终止人姓名
            /// </summary>
            private string _stop_manName;
            /// <summary>
            /// 采购单流水号
            /// </summary>
            private string _pf_sheetno;



            public string branch_no
            {
                get { return _branch_no; }
                set { _branch_no = value; }
            }

            public string trans_no
            {
                get { return _trans_no; }
                set { _trans_no = value; }
            }
            public string vip_type
            {
                get { return _vip_type; }
                set { _vip_type = value; }
            }
            public string oper_man
            {
                get { return _oper_man; }
                set { _oper_man = value; }
            }
            /// <summary>
            /// Nullable, so null can mean no confirmation date is recorded; a plain DateTime would
            /// instead read back as DateTime.MinValue.
            /// </summary>
            public DateTime? confirm_date
            {
                get { return _confirm_date; }
                set { _confirm_date = value; }
            }
            /// <summary>
            /// Non-nullable: a header built without setting it reports DateTime.MinValue, and the
            /// class does not compare it with end_date.
            /// </summary>
            public DateTime start_date
            {
                get { return _start_date; }
                set { _start_date = value; }
            }
            public DateTime end_date
            {
                get { return _end_date; }
                set { _end_date = value; }
            }
            /// <summary>
            /// Nullable like confirm_date; stop_man and stop_manName are separate strings that the
            /// class does not keep in step with this date or with each other.
            /// </summary>
            public DateTime? stop_date
            {
                get { return _stop_date; }
                set { _stop_date = value; }
            }
            public string stop_man
            {
                get { return _stop_man; }
                set { _stop_man = value; }
            }
            /// <summary>
            /// Plain string, so the class accepts any text or null.
            /// </summary>
            public string audit_status
            {
                get { return _audit_status; }
                set { _audit_status = value; }
            }
            public string stop_manName
            {
                get { return _stop_manName; }
                set { _stop_manName = value; }
            }
            public string pf_sheetno
            {
                get { return _pf_sheetno; }
                set { _pf_sheetno = value; }
            }
    }
}
