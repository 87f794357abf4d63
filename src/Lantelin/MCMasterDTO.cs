/*
 * Holds the header of a business sheet on top of BaseBusinessMasterDTO: production department,
 * source and target warehouses with names, BOM codes and BOM item, linked document numbers,
 * supplier, currency, payment method and date, order and sheet amounts, status flags and the
 * ordering person. It has no behaviour; every member is a field-backed property. Four properties
 * carry DisplayName attributes, which code reading them through System.ComponentModel, such as
 * PropertyDescriptor.DisplayName, shows as labels instead of property names. Property names mix
 * PascalCase and snake_case, so serializers or mappers matching by name must use the exact
 * spelling.
 */
using EVMETOR.ESHOP5.Common;using EVMETOR.ESHOP5.Application.Core;using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Most properties are virtual so subclasses can override them; order_man, order_manName,
    /// price, bom_item_name and bom_item_no are not.
    /// </summary>
    public class MCMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 生产部门
        /// </summary>
        private string _deptNo;
        /// <summary>
        /// The label only affects ComponentModel consumers; the JSON property name stays DeptNo.
        /// </summary>
        [DisplayName("生产部门")]
        public virtual string DeptNo
        {
            get { return _deptNo; }
            set { _deptNo = value; }
        }

        /// <summary>
        /// Com_flag, In_flag, Trans_flag, Acct_flag and Branch_flag are free strings; this class
        /// imposes no allowed values, so any checks must happen where they are set or read.
        /// </summary>
        public virtual string Com_flag
        {
            get { return _comFlag; }
            set { _comFlag = value; }
        }
        private string _comFlag;

        public virtual string In_flag
        {
            get { return _inFlag; }
            set { _inFlag = value; }
        }
        private string _inFlag;

        /// <summary>
        /// This header-level Bom_no and the per-line bom_no in MCDetailDTO are separate values that
        /// nothing in these classes keeps equal.
        /// </summary>
        public virtual string Bom_no
        {
            get { return _bomNo; }
            set { _bomNo = value; }
        }
        private string _bomNo;

        public virtual string Group_no
        {
            get { return _groupNo; }
            set { _groupNo = value; }
        }
        private string _groupNo;

        public virtual string Bs_type
        {
            get { return _bsType; }
            set { _bsType = value; }
        }
        private string _bsType;
        /// <summary>
        /// 原料仓库
        /// </summary>
        [DisplayName("原料仓库")]
        public virtual string bom_branch_no
        {
            get { return _bomBranchNo; }
            set { _bomBranchNo = value; }
        }
        private string _bomBranchNo;
        /// <summary>
        /// 数量
        /// </summary>
        [DisplayName("数量")]
        public virtual decimal? Com_item_qty
        {
            // Null means no quantity was set; code reading it must handle that rather than assume
            // zero.
            get { return _comItemQty; }
            set { _comItemQty = value; }
        }
        private decimal? _comItemQty;

        /// <summary>
        /// 报损单号
        /// </summary>
        public virtual string Trans_no
        {
            get { return _transNo; }
            set { _transNo = value; }
        }
        private string _transNo;

        /// <summary>
        /// 平移单号
        /// </summary>
        public virtual string Db_no
        {
            get { return _dbNo; }
            set { _dbNo = value; }
        }
        private string _dbNo;
        /// <summary>
        /// 入库仓库
        /// </summary>
        [DisplayName("入库仓库")]
        public virtual string branch_no
        {
            get { return _branchNo; }
            set { _branchNo = value; }
        }
        private string _branchNo;

        /// <summary>
        /// D_branch_no has no label and is set independently of branch_no and bom_branch_no;
        /// nothing here relates the three warehouses.
        /// </summary>
        public virtual string D_branch_no
        {
            get { return _dBranchNo; }
            set { _dBranchNo = value; }
        }
        private string _dBranchNo;

        /// <summary>
        /// 单据号
        /// </summary>
        public virtual string Voucher_no
        {
            get { return _voucherNo; }
            set { _voucherNo = value; }
        }
        private string _voucherNo;

        public virtual string Supcust_no
        {
            get { return _supcustNo; }
            set { _supcustNo = value; }
        }
        private string _supcustNo;

        public virtual string Coin_no
        {
            get { return _coinNo; }
            set { _coinNo = value; }
        }
        private string _coinNo;

        /// <summary>
        /// 支付方式
        /// </summary>
        public virtual string Pay_way
        {
            get { return _payWay; }
            set { _payWay = value; }
        }
        private string _payWay;

        /// <summary>
        /// 支付日期
        /// </summary>
        public virtual DateTime? Pay_date
        {
            get { return _payDate; }
            set { _payDate = value; }
        }
        private DateTime? _payDate;

        /// <summary>
        /// Order_amt and Sheet_amt are separate nullable values; neither is computed from the other
        /// or from price.
        /// </summary>
        public virtual decimal? Order_amt
        {
            get { return _orderAmt; }
            set { _orderAmt = value; }
        }
        private decimal? _orderAmt;

        public virtual string Order_status
        {
            get { return _orderStatus; }
            set { _orderStatus = value; }
        }
        private string _orderStatus;

        public virtual string Trans_flag
        {
            get { return _transFlag; }
            set { _transFlag = value; }
        }
        private string _transFlag;


        public virtual string Acct_flag
        {
            get { return _acctFlag; }
            set { _acctFlag = value; }
        }
        private string _acctFlag;

        /// <summary>
        /// 单据金额
        /// </summary>
        public virtual decimal? Sheet_amt
        {
            get { return _sheetAmt; }
            set { _sheetAmt = value; }
        }
        private decimal? _sheetAmt;

        /// <summary>
        /// 是否分店
        /// </summary>
        public virtual string Branch_flag
        {
            get { return _branchFlag; }
            set { _branchFlag = value; }
        }
        private string _branchFlag;

        /// <summary>
        /// 分店名称
        /// </summary>
        public virtual string branch_name
        {
            get { return _branchName; }
            set { _branchName = value; }
        }
        private string _branchName;

        /// <summary>
        /// 分店名称
        /// </summary>
        public virtual string bom_branch_name
        {
            get { return _bomBranchName; }
            set { _bomBranchName = value; }
        }
        private string _bomBranchName;
        /// <summary>
        /// order_man holds a code and order_manName a display name; the two are set separately and
        /// are not kept in sync here.
        /// </summary>
        public string order_man
        {
            get { return _orderMan; }
            set { _orderMan = value; }
        }
        private string _orderMan;
        public string order_manName
        {
            get { return _orderManName; }
            set { _orderManName = value; }
        }
        private string _orderManName;

        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? price
        {
            get { return _price; }
            set { _price = value; }
        }
        private decimal? _price;

        /// <summary>
        /// bom_item_name and bom_item_no are stored separately from Bom_no; setting one does not
        /// update the others.
        /// </summary>
        public string bom_item_name
        {
            get { return _bomItemName; }
            set { _bomItemName = value; }
        }
        private string _bomItemName;
        public string bom_item_no
        {
            get { return _bomItemNo; }
            set { _bomItemNo = value; }
        }
        private string _bomItemNo;
    }
}
