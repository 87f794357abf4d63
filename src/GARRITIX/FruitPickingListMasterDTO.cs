using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 水果摘取計畫主檔
    /// </summary>
    public class FruitPickingListMasterDTO:BaseSheetMasterDTO
    {
        /// <summary>
        /// Every field is a plain backing store, so the header enforces no rule between its fields;
        /// any consistency must come from the code that fills it.
        /// </summary>
        private string _trans_no;
        private string _db_no;
        private string _branch_no;
        private string _branch_name;
        /// <summary>
        /// voucher_list is a single string, not a collection, so any list of order numbers it holds
        /// is packed into one value whose format this class does not define.
        /// </summary>
        private string _voucher_list;
        /// <summary>
        /// isApproved and approve_flag are independent fields, a bool and a string; changing one
        /// never changes the other, so code that sets approval should keep both in agreement.
        /// </summary>
        private bool _isApproved;
        private string _approve_flag;
        private string _confirm_man;
        private string _confirm_manName;
        /// <summary>
        /// work_date alone on this header goes through EvmetorDateTimeConverter when serialized
        /// with Newtonsoft.Json, so its JSON text format is set by that converter rather than the
        /// default.
        /// </summary>
        private DateTime? _work_date;
        private string _order_man;
        private string _order_manName;
        private string _allocate_way;

        /// <summary>
        /// 轉撥單號碼
        /// </summary>
        public string trans_no
        {
            get { return this._trans_no; }
            set { this._trans_no = value; }
        }
        /// <summary>
        /// 供應商／廠商編號
        /// </summary>
        public string db_no
        {
            get { return this._db_no; }
            set { this._db_no = value; }
        }
        /// <summary>
        /// 出貨門市編號
        /// </summary>
        public string branch_no
        {
            get { return this._branch_no; }
            set { this._branch_no = value; }
        }
        /// <summary>
        /// 出貨門市名稱
        /// </summary>
        public string branch_name
        {
            get { return this._branch_name; }
            set { this._branch_name = value; }
        }
        /// <summary>
        /// 定單單號清單
        /// </summary>
        public string voucher_list
        {
            get { return this._voucher_list; }
            set { this._voucher_list = value; }
        }
        /// <summary>
        /// 是否已核准使用
        /// </summary>
        public bool isApproved
        {
            get { return this._isApproved; }
            set { this._isApproved = value; }
        }
        /// <summary>
        /// 核准碼
        /// </summary>
        public string approve_flag
        {
            get { return this._approve_flag; }
            set { this._approve_flag = value; }
        }
        /// <summary>
        /// 資料確認人
        /// </summary>
        public string confirm_man
        {
            get { return this._confirm_man; }
            set { this._confirm_man = value; }
        }
        /// <summary>
        /// 資料確認人名稱
        /// </summary>
        public string confirm_manName
        {
            get { return this._confirm_manName; }
            set { this._confirm_manName = value; }
        }
        /// <summary>
        /// 工作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date
        {
            get { return this._work_date; }
            set { this._work_date = value; }
        }
        /// <summary>
        /// 建檔人代號
        /// </summary>
        public string order_man
        {
            get { return this._order_man; }
            set { this._order_man = value; }
        }
        /// <summary>
        /// 建檔人名稱
        /// </summary>
        public string order_manName
        {
            get { return _order_manName; }
            set { _order_manName = value; }
        }
        /// <summary>
        /// 分貨類型
        /// </summary>
        public string allocate_way
        {
            get { return _allocate_way; }
            set { _allocate_way = value; }
        }
    }
}
