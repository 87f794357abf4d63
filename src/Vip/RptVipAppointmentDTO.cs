using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Every property is a plain pass-through to its private field, with no validation, trimming or
    /// change notification. Every string starts as null.
    /// </summary>
    public class RptVipAppointmentDTO : BaseReportDTO
    {
        #region ๅๆงๅญๆฎต

        /// <summary>
        /// ๅบ้จ็ผๅท
        /// </summary>
        public string branch_no { get => _branch_no; set => _branch_no = value; }
        /// <summary>
        /// ๅบ้จๅ็งฐ
        /// </summary>
        public string branch_name { get => _branch_name; set => _branch_name = value; }
        /// <summary>
        /// ไผๅๅกIDๅท
        /// </summary>
        public string card_id { get => _card_id; set => _card_id = value; }
        /// <summary>
        /// ไผๅๅก็ผๅท
        /// </summary>
        public string card_no { get => _card_no; set => _card_no = value; }
        /// <summary>
        /// ๅกๅ็งฐ
        /// </summary>
        public string type_name { get => _type_name; set => _type_name = value; }
        /// <summary>
        /// ไผๅๅงๅ
        /// </summary>
        public string vip_name { get => _vip_name; set => _vip_name = value; }
        /// <summary>
        /// ๆๆบๅท
        /// </summary>
        public string mobile { get => _mobile; set => _mobile = value; }
        /// <summary>
        /// ้ขๆ็น้ข
        /// </summary>
        public DateTime? appointment_date { get => _appointment_date; set => _appointment_date = value; }
        /// <summary>
        /// ๅผๅงๆถ้ด
        /// </summary>
        public string begin_date { get => _begin_date; set => _begin_date = value; }
        /// <summary>
        /// ็ปๆๆถ้ด
        /// </summary>
        public string end_date { get => _end_date; set => _end_date = value; }
        /// <summary>
        /// ๆๅก้กน็ฎ็ผๅท
        /// </summary>
        public string server_no { get => _server_no; set => _server_no = value; }
        /// <summary>
        /// ๆๅก้กน็ฎๅ็งฐ
        /// </summary>
        public string server_name { get => _server_name; set => _server_name = value; }
        /// <summary>
        /// ๆๅกๅธๅๅ็งฐๆญๅไบบ
        /// </summary>
        public string technician_name { get => _technician_name; set => _technician_name = value; }
        /// <summary>
        /// ๅปบๅฝไบบID
        /// </summary>
        public string oper_id { get => _oper_id; set => _oper_id = value; }
        /// <summary>
        /// ๅปบๅฝไบบๅงๅ
        /// </summary>
        public string oper_name { get => _oper_name; set => _oper_name = value; }
        /// <summary>
        /// ๆถๅกๅ็จๆทID
        /// </summary>
        public string check_oper_id { get => _check_oper_id; set => _check_oper_id = value; }
        /// <summary>
        /// ๆถๅกๅ็จๆทๅง๏ฟฝ</summary>
        public string check_oper_name { get => _check_oper_name; set => _check_oper_name = value; }
        /// <summary>
        /// ๅๆถๅ็จๆทID
        /// </summary>
        public string cancel_oper_id { get => _cancel_oper_id; set => _cancel_oper_id = value; }
        /// <summary>
        /// ๅๆถๅ็จๆทๅง๏ฟฝ</summary>
        public string cancel_oper_name { get => _cancel_oper_name; set => _cancel_oper_name = value; }
        /// <summary>
        /// ๅฐๅบๅ็จๆทID
        /// </summary>
        public string arrive_oper_id { get => _arrive_oper_id; set => _arrive_oper_id = value; }
        /// <summary>
        /// ๅฐๅบๅ็จๆทๅง๏ฟฝ</summary>
        public string arrive_oper_name { get => _arrive_oper_name; set => _arrive_oper_name = value; }

        /// <summary>
        /// These fields have no access modifier, so they are private and the properties above are
        /// the only outside access.
        /// </summary>
        string _branch_no;
        /// <summary>
        /// ๅ็ญดๅญๆฎต
        /// </summary>
        string _branch_name;
        /// <summary>
        /// card_id and card_no are independent strings. Neither is derived from the other.
        /// </summary>
        string _card_id;
        /// <summary>
        /// ๅฅ้ชๅกๅ็งฐๅญๆฎต
        /// </summary>
        string _card_no;
        /// <summary>
        /// ๅก็ฑปๅๅ็งฐๅญๆฎต
        /// </summary>
        string _type_name;
        string _vip_name;
        /// <summary>
        /// Held as text, so leading zeros and symbols are kept exactly as given.
        /// </summary>
        string _mobile;
        /// <summary>
        /// Nullable, so an unset appointment date stays null rather than DateTime.MinValue. The
        /// begin_date and end_date times are plain strings, so nothing here checks their format or
        /// their order.
        /// </summary>
        DateTime? _appointment_date;
        /// <summary>
        /// ้ขๆๆถ้ดๅผๅงๅญๆฎต
        /// </summary>
        string _begin_date;
        /// <summary>
        /// ้ขๆๆถ้ด็ปๆๅญๆฎต
        /// </summary>
        string _end_date;
        /// <summary>
        /// ๆๅก้กน็ฎ็ผๅทๅญๆฎต
        /// </summary>
        string _server_no;
        /// <summary>
        /// ๆๅก้กน็ฎๅ็งฐๅญๆฎต
        /// </summary>
        string _server_name;
        /// <summary>
        /// ๆๅกๅธๅ็ผๅๅญๆฎต
        /// </summary>
        string _technician_name;
        /// <summary>
        /// Each id and its name are stored separately, and nothing here keeps a pair consistent, so
        /// set both together.
        /// </summary>
        string _oper_id;
        string _oper_name;
        /// <summary>
        /// The check, cancel and arrive pairs stay null until a caller sets them. Null means no
        /// value was assigned, not an empty name.
        /// </summary>
        string _check_oper_id;
        string _check_oper_name;
        string _cancel_oper_id;
        string _cancel_oper_name;
        string _arrive_oper_id;
        string _arrive_oper_name;
        #endregion
    }
}
