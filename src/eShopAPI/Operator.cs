/*
 * Holds one operator record as a flat set of mutable properties, each a plain get/set pair over a
 * private field with no validation, conversion or cross-field checks. Values go in and come out
 * unchanged, so any rule about formats, ranges or allowed codes must be kept by the code that
 * fills or reads the object. Reference-type and nullable fields start as null, which lets a caller
 * tell an unset value from a zero or false one. The class sets no defaults of its own.
 */
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// 操作员对应类
    /// </summary>
    public class Operator
    {
        //操作员代码
        private string _oper_id;

        //操作员名称
        private string _oper_name;

        //操作员密码
        private string _oper_pw;

        //操作员状态
        private string _oper_status;

        //操作员角色
        private string _oper_type;

        //最后操作时间
        private DateTime? _last_time;

        //输出汇率
        private decimal? _output_rate;

        //机构代码 
        private string _branch_no;

        //收银工号标志
        private string _cashier_flag;

        //允许录入门店 
        private string _data_grant;

        //确认密码
        private string _confirm_pw;

        //允许收银机 
        private string _cashier_grant;

        //允许限额折扣(%)
        private decimal? _limit_discount;

        //允许优惠折扣(%)
        private decimal? _save_discount;

        //控制中心 
        private string _contral_center;

        //允许调比授权
        private string _price_grant;

        //允许改单行折扣率
        private decimal? _cashier_dct_one;

        //允许改整单折扣率
        private decimal? _cashier_dct_all;

        //区域编号
        private string _area_no;

        //手工折扣率区域
        private decimal? _discount_rate;

        //受管理MAC机器
        private bool? _approval_mac_flag;

        //盘点权限type char(1)
        private string _stock_flag;

        //其它盘点权限
        private string _other_stock_flag;

        //领物权限标志
        private string _get_licesence_flag;

        //审核权限标志
        private string _audit_flag;

        //基本数据交换标志
        private string _home_data_flag;

        //nvarchar (20)
        //手机号码
        private string _mobile;

        //零售收银标志
        private string _sale_flag;

        //会员卡业务员代码
        private string _sale_id;

        /// <summary>
        /// 操作员代码
        /// </summary>
        public string oper_id
        {
            // Returned exactly as stored. It stays null until assigned, and this class does not
            // check for empty or duplicate codes.
            get { return _oper_id; }
            set { _oper_id = value; }
        }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }

        /// <summary>
        /// 操作员密码
        /// </summary>
        public string oper_pw
        {
            // The password string is kept exactly as given. This class does not transform it or
            // compare it with confirm_pw.
            get { return _oper_pw; }
            set { _oper_pw = value; }
        }

        /// <summary>
        /// 操作员状态
        /// </summary>
        public string oper_status
        {
            // The status is an unconstrained string, so any set of allowed codes is defined by the
            // callers and not here.
            get { return _oper_status; }
            set { _oper_status = value; }
        }

        /// <summary>
        /// 操作员角色
        /// </summary>
        public string oper_type
        {
            get { return _oper_type; }
            set { _oper_type = value; }
        }

        /// <summary>
        /// 最后操作时间
        /// </summary>
        public DateTime? last_time
        {
            // Nullable, so null means no time has been recorded. The value is stored without any
            // time-zone or precision adjustment.
            get { return _last_time; }
            set { _last_time = value; }
        }

        /// <summary>
        /// 输出汇率
        /// </summary>
        public decimal? output_rate
        {
            // Nullable decimal, so null (not set) stays distinct from an explicit rate of 0.
            get { return _output_rate; }
            set { _output_rate = value; }
        }

        /// <summary>
        /// 门店
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            // The block-bodied setter behaves exactly like the one-line setters: it stores the
            // value unchanged, with no lookup or normalisation.
            set
            {
                _branch_no = value;
            }
        }

        /// <summary>
        /// 收银工号标志
        /// </summary>
        public string cashier_flag
        {
            get { return _cashier_flag; }
            set { _cashier_flag = value; }
        }

        /// <summary>
        /// 允许录入门店
        /// </summary>
        public string data_grant
        {
            get { return _data_grant; }
            set { _data_grant = value; }
        }

        /// <summary>
        /// 确认密码
        /// </summary>
        public string confirm_pw
        {
            // The setter does not compare this value with oper_pw. A check that the two match has
            // to happen outside this class, before or after assignment.
            get { return _confirm_pw; }
            set { _confirm_pw = value; }
        }

        /// <summary>
        /// 允许收银机
        /// </summary>
        public string cashier_grant
        {
            get { return _cashier_grant; }
            set { _cashier_grant = value; }
        }

        /// <summary>
        /// 允许限额折扣
        /// </summary>
        public decimal? limit_discount
        {
            // The field comment marks this as a percentage, but no range is enforced. A value such
            // as 150 or -5 is stored as given.
            get { return _limit_discount; }
            set { _limit_discount = value; }
        }

        /// <summary>
        /// 允许优惠折扣
        /// </summary>
        public decimal? save_discount
        {
            // Like limit_discount, this is a percentage stored without bounds, and null stays
            // distinct from 0.
            get { return _save_discount; }
            set { _save_discount = value; }
        }

        /// <summary>
        /// 控制中心
        /// </summary>
        public string contral_center
        {
            get { return _contral_center; }
            set { _contral_center = value; }
        }

        /// <summary>
        /// 允许调比授权
        /// </summary>
        public string price_grant
        {
            get { return _price_grant; }
            set { _price_grant = value; }
        }

        /// <summary>
        /// 允许改单行折扣率
        /// </summary>
        public decimal? cashier_dct_one
        {
            // The per-line rate is independent of cashier_dct_all. Setting one never changes the
            // other.
            get { return _cashier_dct_one; }
            set { _cashier_dct_one = value; }
        }

        /// <summary>
        /// 允许改整单折扣率
        /// </summary>
        public decimal? cashier_dct_all
        {
            // The whole-document rate has no rule tying it to cashier_dct_one. For example, it can
            // be larger or smaller than the per-line rate.
            get { return _cashier_dct_all; }
            set { _cashier_dct_all = value; }
        }

        /// <summary>
        /// 区域编号
        /// </summary>
        public string area_no
        {
            get { return _area_no; }
            set { _area_no = value; }
        }

        /// <summary>
        /// 手工折扣率区域
        /// </summary>
        public decimal? discount_rate
        {
            // Nullable decimal with no range check. Null means no manual rate has been given.
            get { return _discount_rate; }
            set { _discount_rate = value; }
        }

        /// <summary>
        /// 受管理MAC机器
        /// </summary>
        public bool? approval_mac_flag
        {
            // Nullable bool, so it has three states: true, false, and null for not specified.
            get { return _approval_mac_flag; }
            set { _approval_mac_flag = value; }
        }

        /// <summary>
        /// 盘点权限
        /// </summary>
        public string stock_flag
        {
            // The field comment describes a char(1) column, but the property is a string and
            // length is not enforced here. A longer value is accepted unchanged.
            get { return _stock_flag; }
            set { _stock_flag = value; }
        }

        /// <summary>
        /// 其它盘点权限
        /// </summary>
        public string other_stock_flag
        {
            get { return _other_stock_flag; }
            set { _other_stock_flag = value; }
        }

        /// <summary>
        /// 领物权限标志
        /// </summary>
        public string get_licesence_flag
        {
            get { return _get_licesence_flag; }
            set { _get_licesence_flag = value; }
        }

        /// <summary>
        /// 审核权限标志
        /// </summary>
        public string audit_flag
        {
            get { return _audit_flag; }
            set { _audit_flag = value; }
        }

        /// <summary>
        /// 基本数据交换标志
        /// </summary>
        public string home_data_flag
        {
            get { return _home_data_flag; }
            set { _home_data_flag = value; }
        }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string mobile
        {
            // The field comment notes an nvarchar(20) column. The property does not trim or limit
            // length, so oversize values reach whatever stores them.
            get { return _mobile; }
            set { _mobile = value; }
        }

        /// <summary>
        /// 零售收银标志
        /// </summary>
        public string sale_flag
        {
            get { return _sale_flag; }
            set { _sale_flag = value; }
        }

        /// <summary>
        /// 会员卡业务员代码
        /// </summary>
        public string sale_id
        {
            // Stored as a plain string. This class does not check it against oper_id or any other
            // member.
            get { return _sale_id; }
            set { _sale_id = value; }
        }

    }
}
