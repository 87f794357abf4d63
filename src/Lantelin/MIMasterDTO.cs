/*
 * Holds the header of a combined-item processing order: departments, stores and warehouses,
 * formula, flags, payment data, totals, status and operator. The backing-field properties store
 * what they are given with no checks. Paired code and name fields, such as branch_no and
 * branch_name, are set separately, and nothing here keeps them consistent. Four properties carry
 * DisplayName attributes, which System.ComponentModel consumers read in place of the property
 * name.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.ComponentModel;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MIMasterDTO : BaseBusinessMasterDTO
    {

        /// <summary>
        /// DeptNo's DisplayName repeats its summary text, unlike the other three DisplayName
        /// attributes in this class, whose labels differ from their summaries.
        /// </summary>
        private string _deptNo;
        /// <summary>
        /// 生产部门
        /// </summary>
        [DisplayName("生产部门")]
        public virtual string DeptNo
        {
            get { return _deptNo; }
            set { _deptNo = value; }
        }

        /// <summary>
        /// Com_flag, In_flag, Trans_flag, Acct_flag and Branch_flag are plain strings, so any value
        /// can be stored; no allowed set of flag values is enforced here.
        /// </summary>
        private string _com_flag;
        /// <summary>
        /// 组合标志
        /// </summary>
        public virtual string Com_flag
        {
            get { return _com_flag; }
            set { _com_flag = value; }
        }

        private string _in_flag;
        /// <summary>
        /// 委外标志
        /// </summary>
        public virtual string In_flag
        {
            get { return _in_flag; }
            set { _in_flag = value; }
        }

        private string _bom_no;
        /// <summary>
        /// 配方
        /// </summary>
        public virtual string Bom_no
        {
            get { return _bom_no; }
            set { _bom_no = value; }
        }

        private string _group_no;
        /// <summary>
        /// 群组编号
        /// </summary>
        public virtual string Group_no
        {
            get { return _group_no; }
            set { _group_no = value; }
        }

        private string _bs_type;
        /// <summary>
        /// 业态类别
        /// </summary>
        public virtual string Bs_type
        {
            get { return _bs_type; }
            set { _bs_type = value; }
        }

        /// <summary>
        /// The summary calls this a raw-material store, while DisplayName labels it 原料仓库; anything
        /// that labels fields through DisplayName shows the warehouse wording.
        /// </summary>
        private string _bom_branch_no;
        /// <summary>
        /// 原料门店
        /// </summary>
        [DisplayName("原料仓库")]
        public virtual string bom_branch_no
        {
            get { return _bom_branch_no; }
            set { _bom_branch_no = value; }
        }

        /// <summary>
        /// DisplayName shortens this to 数量, though the summary calls it the combined-item quantity.
        /// </summary>
        private decimal? _com_item_qty;
        /// <summary>
        /// 组合件数量
        /// </summary>
        [DisplayName("数量")]
        public virtual decimal? com_item_qty
        {
            get { return _com_item_qty; }
            set { _com_item_qty = value; }
        }

        private string _trans_no;
        /// <summary>
        /// 调拨控制人
        /// </summary>
        public virtual string Trans_no
        {
            get { return _trans_no; }
            set { _trans_no = value; }
        }

        /// <summary>
        /// Some members here differ from MIOrderDTO members only in letter case (Db_no versus
        /// db_no), so matching properties by exact, case-sensitive name would not pair them.
        /// </summary>
        private string _db_no;
        /// <summary>
        /// 典当类型
        /// </summary>
        public virtual string Db_no
        {
            get { return _db_no; }
            set { _db_no = value; }
        }

        /// <summary>
        /// DisplayName labels this 入库仓库, the receiving warehouse, while the summary calls it a
        /// store number; bom_branch_no is the raw-material counterpart.
        /// </summary>
        private string _branch_no;
        /// <summary>
        /// 门店编号
        /// </summary>
        [DisplayName("入库仓库")]
        public virtual string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        private string _d_branch_no;
        /// <summary>
        /// 分店编号
        /// </summary>
        public virtual string D_branch_no
        {
            get { return _d_branch_no; }
            set { _d_branch_no = value; }
        }

        private string _voucher_no;
        /// <summary>
        /// 凭证类型
        /// </summary>
        public virtual string Voucher_no
        {
            get { return _voucher_no; }
            set { _voucher_no = value; }
        }

        private string _supcust_no;
        /// <summary>
        /// 供应商客户编号
        /// </summary>
        public virtual string Supcust_no
        {
            get { return _supcust_no; }
            set { _supcust_no = value; }
        }

        private string _coin_no;
        /// <summary>
        /// 币种
        /// </summary>
        public virtual string Coin_no
        {
            get { return _coin_no; }
            set { _coin_no = value; }
        }

        private string _pay_way;
        /// <summary>
        /// 付款方式
        /// </summary>
        public virtual string Pay_way
        {
            get { return _pay_way; }
            set { _pay_way = value; }
        }

        private DateTime? _pay_date;
        /// <summary>
        /// 回款日期
        /// </summary>
        public virtual DateTime? Pay_date
        {
            get { return _pay_date; }
            set { _pay_date = value; }
        }

        /// <summary>
        /// Per its summary, Order_amt is a total quantity, while Sheet_amt below holds the total
        /// amount; neither is computed from detail rows here.
        /// </summary>
        private decimal? _order_amt;
        /// <summary>
        /// 订单总数量
        /// </summary>
        public virtual decimal? Order_amt
        {
            get { return _order_amt; }
            set { _order_amt = value; }
        }

        private string _order_status;
        /// <summary>
        /// 订单状态
        /// </summary>
        public virtual string Order_status
        {
            get { return _order_status; }
            set { _order_status = value; }
        }

        private string _trans_flag;
        /// <summary>
        /// 调拨标志
        /// </summary>
        public virtual string Trans_flag
        {
            get { return _trans_flag; }
            set { _trans_flag = value; }
        }

        private string _acct_flag;
        /// <summary>
        /// 入账标志
        /// </summary>
        public virtual string Acct_flag
        {
            get { return _acct_flag; }
            set { _acct_flag = value; }
        }

        private decimal? _sheet_amt;
        /// <summary>
        /// 订单总金额
        /// </summary>
        public virtual decimal? Sheet_amt
        {
            get { return _sheet_amt; }
            set { _sheet_amt = value; }
        }

        private string _branch_flag;
        /// <summary>
        /// 门店标志
        /// </summary>
        public virtual string Branch_flag
        {
            get { return _branch_flag; }
            set { _branch_flag = value; }
        }

        /// <summary>
        /// branch_name and bom_branch_name have no summary or DisplayName; they sit beside
        /// branch_no and bom_branch_no and are set independently of them.
        /// </summary>
        private string _branch_name;
        public virtual string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        private string _bom_branch_name;
        public virtual string bom_branch_name
        {
            get { return _bom_branch_name; }
            set { _bom_branch_name = value; }
        }
        /// <summary>
        /// From here on the members are plain auto-properties rather than virtual wrappers, so a
        /// derived type cannot override them.
        /// </summary>
        public string order_man { get; set; }
        public string order_manName { get; set; }

        public decimal? price { get; set; }

        public string bom_item_name { get; set; }
        public string bom_item_no { get; set; }
    }
}
