/*
 * Holds one detail row as a plain data carrier on top of BaseSheetDetailDTO. Each property reads
 * and writes its own private field with no checks, conversion or side effects, so whatever a
 * caller assigns, including null, comes back unchanged. Dates and quantities are nullable, so a
 * row can carry an absent value that is distinct from zero or a default date. Nothing here ties
 * one field to another, so any consistency between them has to be kept by the code that fills the
 * object.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 水果摘取計畫明細檔
    /// </summary>
    public class FruitPickingListDetailDTO:BaseSheetDetailDTO
    {
        /// <summary>
        /// Each private field below backs exactly one public property whose name is the field name
        /// without its leading underscore, and nothing else in this class touches it.
        /// </summary>
        private string _voucher_no;
        private string _d_branch_no;
        private string _d_branch_name;
        private string _branch_no;
        private string _item_no;
        private string _item_subno;
        private string _item_name;
        private string _unit_no;
        private string _item_size;
        private string _item_barcode;
        /// <summary>
        /// Both dates are nullable, so an unset row holds null rather than DateTime.MinValue, and
        /// readers should check HasValue before using either one.
        /// </summary>
        private DateTime? _produce_date;
        private DateTime? _valid_date;
        /// <summary>
        /// All five numeric fields are nullable decimals, and C# arithmetic on them yields null
        /// when either side is null; for example, an order_qty of 10 minus a null real_qty gives
        /// null, not 10.
        /// </summary>
        private decimal? _order_qty;
        private decimal? _real_qty;
        private decimal? _large_qty;
        private decimal? _spec;
        /// <summary>
        /// This value is kept in its own field, and assigning real_qty never updates it, so a
        /// caller that wants to compare the two must set this value itself.
        /// </summary>
        private decimal? _org_real_qty;
        /// <summary>
        /// Despite its qty suffix this field is a string, so it cannot be added to the decimal
        /// quantities without parsing it first.
        /// </summary>
        private string _box_conn_qty;
        private string _place_no;
        private string _place_name;
        private string _item_clsname;
        private string _item_clsno;
        private string _memo;
        private string _customerNo;
        private string _main_supcust;
        /// <summary>
        /// This field is stored apart from _d_branch_no, and the class never copies one into the
        /// other, so each must be assigned on its own.
        /// </summary>
        private string _d_branch_no_ws;
        private string _package_no;
        /// <summary>
        /// 定單號碼
        /// </summary>
        public string voucher_no
        {
            get { return this._voucher_no; }
            set { this._voucher_no = value; }
        }
        /// <summary>
        /// 出貨門市編號
        /// </summary>
        public string d_branch_no
        {
            get { return this._d_branch_no; }
            set { this._d_branch_no = value; }
        }
        /// <summary>
        /// 出貨門市名稱
        /// </summary>
        public string d_branch_name
        {
            get { return this._d_branch_name; }
            set { this._d_branch_name = value; }
        }
        /// <summary>
        /// 訂貨門市編號
        /// </summary>
        public string branch_no
        {
            get { return this._branch_no; }
            set { this._branch_no = value; }
        }
        /// <summary>
        /// 商品編號
        /// </summary>
        public string item_no
        {
            get { return this._item_no; }
            set { this._item_no = value; }
        }
        /// <summary>
        /// Unlike its neighbours, this property has no summary and declares its setter before its
        /// getter; the order of the accessors has no effect on behaviour.
        /// </summary>
        public string item_subno
        {
            set { this._item_subno = value; }
            get { return _item_subno; }
        }
        /// <summary>
        /// 商品名稱
        /// </summary>
        public string item_name
        {
            get { return this._item_name; }
            set { this._item_name = value; }
        }
        /// <summary>
        /// 計量單位編號
        /// </summary>
        public string unit_no
        {
            get { return this._unit_no; }
            set { this._unit_no = value; }
        }
        /// <summary>
        /// 商品規格
        /// </summary>
        public string item_size
        {
            get { return this._item_size; }
            set { this._item_size = value; }
        }
        /// <summary>
        /// 條碼號碼
        /// </summary>
        public string item_barcode
        {
            get { return this._item_barcode; }
            set { this._item_barcode = value; }
        }
        /// <summary>
        /// 生產日期
        /// </summary>
        public DateTime? produce_date
        {
            get { return this._produce_date; }
            set { this._produce_date = value; }
        }
        /// <summary>
        /// 有效日期
        /// </summary>
        public DateTime? valid_date
        {
            get { return this._valid_date; }
            set { this._valid_date = value; }
        }
        /// <summary>
        /// 訂貨數
        /// </summary>
        public decimal? order_qty
        {
            get { return this._order_qty; }
            set { this._order_qty = value; }
        }
        /// <summary>
        /// 實際數
        /// </summary>
        public decimal? real_qty
        {
            get { return this._real_qty; }
            set { this._real_qty = value; }
        }
        /// <summary>
        /// 大箱數
        /// </summary>
        public decimal? large_qty
        {
            get { return this._large_qty; }
            set { this._large_qty = value; }
        } 
        /// <summary>
        /// 規格
        /// </summary>
        public decimal? spec
        {
            get { return this._spec; }
            set { this._spec = value; }
        }
        /// <summary>
        /// 原實際數量
        /// </summary>
        public decimal? org_real_qty
        {
            get { return this._org_real_qty; }
            set { this._org_real_qty = value; }
        }
        /// <summary>
        /// 轉箱連結號碼
        /// </summary>
        public string box_conn_qty
        {
            get { return this._box_conn_qty; }
            set { this._box_conn_qty = value; }
        }
        /// <summary>
        /// 存放編號
        /// </summary>
        public string place_no
        {
            get { return this._place_no; }
            set { this._place_no = value; }
        }
        /// <summary>
        /// 存放名稱
        /// </summary>
        public string place_name
        {
            get { return this._place_name; }
            set { this._place_name = value; }
        }
        /// <summary>
        /// 商品類別名稱
        /// </summary>
        public string item_clsname
        {
            get { return this._item_clsname; }
            set { this._item_clsname = value; }
        }
        /// <summary>
        /// 商品類別編號
        /// </summary>
        public string item_clsno
        {
            get { return this._item_clsno; }
            set { this._item_clsno = value; }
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
        /// 客戶編號
        /// </summary>
        public string customerNo
        {
            // This property also lists its setter first, which changes nothing, and it is a plain
            // pass-through like the rest.
            set { _customerNo = value; }
            get { return _customerNo; }
        }
        /// <summary>
        /// 主供應商、主廠商
        /// </summary>
        public string main_supcust
        {
            get { return _main_supcust; }
            set { _main_supcust = value; }
        }
        /// <summary>
        /// 出貨門市編號
        /// </summary>
        public string d_branch_no_ws
        {
            get { return _d_branch_no_ws; }
            set { _d_branch_no_ws = value; }
        }
        /// <summary>
        /// 包裝編號
        /// </summary>
        public string package_no
        {
            get { return _package_no; }
            set { _package_no = value; }
        }
    }
}
