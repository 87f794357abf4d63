using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 工單維護
    /// </summary>
    public class FruitPickingListOrderDTO
    {
        /// <summary>
        /// This class does not derive from the sheet base types used by the picking list header and
        /// lines, so it carries only the members declared here.
        /// </summary>
        private string _sheet_no;
        /// <summary>
        /// sheet_num is a non-nullable int, so an unset item number reads as 0 rather than null.
        /// </summary>
        private int _sheet_num;
        /// <summary>
        /// approved and approve_flag are separate strings with their own Y/N meanings as described;
        /// nothing here ties one to the other.
        /// </summary>
        private string _approved;
        private string _approve_flag;
        private string _oper_id;
        private string _oper_name;

        /// <summary>
        /// oper_date and work_date both use EvmetorDateTimeYMDConverter under Newtonsoft.Json, so
        /// their JSON form is governed by that converter rather than the default date format.
        /// </summary>
        private DateTime? _oper_date;
        private string _confirm_man;
        private string _confirm_manName;

        private DateTime? _work_date;

        private string _memo;
        /// <summary>
        /// print_num is nullable, so a record never printed may carry null rather than 0; callers
        /// that count prints must handle null before adding to it.
        /// </summary>
        private int? _print_num;

        /// <summary>
        /// 工單號碼
        /// </summary>
        public string sheet_no
        {
            get { return this._sheet_no; }
            set { this._sheet_no = value; }
        }
        /// <summary>
        /// 工單項次
        /// </summary>
        public int sheet_num
        {
            get { return this._sheet_num; }
            set { this._sheet_num = value; }
        }
        /// <summary>
        /// 核准Y: 已發貨(不可修改)
        /// </summary>
        public string approved
        {
            get { return this._approved; }
            set { this._approved = value; }
        }
        /// <summary>
        /// 核准碼 Y已核准，N待核准
        /// </summary>
        public string approve_flag
        {
            get { return this._approve_flag; }
            set { this._approve_flag = value; }
        }
        /// <summary>
        /// 建檔人
        /// </summary>
        public string oper_id
        {
            get { return this._oper_id; }
            set { this._oper_id = value; }
        }
        /// <summary>
        /// 建檔人姓名
        /// </summary>
        public string oper_name
        {
            get { return this._oper_name; }
            set { this._oper_name = value; }
        }

        /// <summary>
        /// 建檔日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? oper_date
        {
            get { return this._oper_date; }
            set { this._oper_date = value; }
        }
        /// <summary>
        /// 財務審核人
        /// </summary>
        public string confirm_man
        {
            get { return this._confirm_man; }
            set { this._confirm_man = value; }
        }
        /// <summary>
        /// 財務審核人姓名
        /// </summary>
        public string confirm_manName
        {
            get { return this._confirm_manName; }
            set { this._confirm_manName = value; }
        }

        /// <summary>
        /// 工作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? work_date
        {
            get { return this._work_date; }
            set { this._work_date = value; }
        }

        /// <summary>
        /// 備註
        /// </summary>
        public string memo
        {
            get { return this._memo; }
            set { this._memo = value; }
        }
        /// <summary>
        /// 列印次數
        /// </summary>
        public int? print_num
        {
            get { return this._print_num; }
            set { this._print_num = value; }
        }
    }
}
