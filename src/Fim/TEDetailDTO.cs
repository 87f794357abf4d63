/*
 * Holds one detail row of a sheet as a flat set of values. Each public property reads and writes
 * its own private field with no checks, conversion or side effects, so whatever a caller assigns
 * comes back unchanged. Members typed as plain decimal start at 0 and cannot show that a value was
 * never set. The decimal?, DateTime?, string and list members stay null until assigned. Nothing
 * here links the amounts to one another, so any totals or balances are left to the code that fills
 * the object.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;


/*
 * 代码生成器
 * 源数据表名：T_EE_D
 */
namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Declares no constructor, so a new instance starts with every field below at its type
    /// default: 0 for decimal, and null for strings, nullable values and the list.
    /// </summary>
    public class TEDetailDTO : BaseSheetDetailDTO
    {
        private string _record_no;
        private string _reception_no;
        /// <summary>
        /// _sheet_amt, _extract_amt, _not_amt and _already_amt are non-nullable, so an amount never
        /// assigned reads as 0. A caller that must tell "not supplied" from zero has to track that
        /// outside this object.
        /// </summary>
        private decimal _sheet_amt;
        private decimal _extract_amt;
        private decimal _not_amt;
        private decimal _already_amt;
        private string _voucher_no;
        /// <summary>
        /// _chr_selected is a string rather than a bool, so any text is accepted and no fixed set
        /// of selected or unselected values is enforced here.
        /// </summary>
        private string _chr_selected;
        private decimal _other_amt;
        private string _coin_no;
        private string _other1;
        private string _other2;
        private string _other3;
        /// <summary>
        /// _num1 and _num2 are non-nullable decimals, so they read as 0 whenever they are left
        /// unused.
        /// </summary>
        private decimal _num1;
        private decimal _num2;
        private string _branch_no;
        private decimal _should_amt;
        /// <summary>
        /// _discount is stored exactly as given, with no range check, so a rate above 1, above 100
        /// or below 0 is kept as is.
        /// </summary>
        private decimal _discount;
        /// <summary>
        /// Unlike _sheet_amt, this is nullable, so null means the native-currency amount was not
        /// supplied while 0 is a real value. For example, a row built with only sheet_amt = 50 has
        /// sheet_amt_native null.
        /// </summary>
        private decimal? _sheet_amt_native;
        /// <summary>
        /// _acc_date has no JsonConverter attribute, unlike work_date in TEMasterDTO. If the object
        /// is serialized with Json.NET, this date follows whatever the serializer settings specify.
        /// </summary>
        private DateTime? _acc_date;
        private decimal _tax_amt;
        private string _charge_no;
        private string _charge_name;
        /// <summary>
        /// _sub_amt is nullable, so a row with no coupon amount can hold null instead of 0, and the
        /// two stay distinguishable.
        /// </summary>
        private decimal? _sub_amt;
        private string _remark;
        /// <summary>
        /// _review_date keeps the date as text, so no parsing or validation happens here and the
        /// format is whatever the caller supplies.
        /// </summary>
        private string _review_date;
        private string _order_man;
        private string _memo;
        /// <summary>
        /// _sale_qty is nullable, so a row that carries no quantity holds null rather than 0.
        /// </summary>
        private decimal? _sale_qty;
        private string _pay_way;
        private string _pay_name;
        private string _bank_name;
        private string _bank_address;
        private string _bank_no;
        private string _agency_cls_name;
        /// <summary>
        /// 导游
        /// </summary>
        private string _guide_name;
        /// <summary>
        /// 人数
        /// </summary>
        private string _person_num;
        /// <summary>
        /// _guide_names starts as null, not as an empty list, so reading guide_names before
        /// assignment gives null. Once it is set, the getter returns the same List instance, so
        /// adding to the returned list changes this object's list.
        /// </summary>
        private List<string> _guide_names;

        /// <summary>
        /// 记录标识
        /// </summary>
        public string record_no
        {
            get { return _record_no; }
            set { _record_no = value; }
        }

        /// <summary>
        /// 团号
        /// </summary>
        public string reception_no
        {
            get { return _reception_no; }
            set { _reception_no = value; }
        }

        /// <summary>
        /// 单据金额
        /// </summary>
        public decimal sheet_amt
        {
            get { return _sheet_amt; }
            set { _sheet_amt = value; }
        }

        /// <summary>
        /// 弃单金额
        /// </summary>
        public decimal extract_amt
        {
            get { return _extract_amt; }
            set { _extract_amt = value; }
        }

        /// <summary>
        /// 未借金额
        /// </summary>
        public decimal not_amt
        {
            get { return _not_amt; }
            set { _not_amt = value; }
        }

        /// <summary>
        /// 已还金额
        /// </summary>
        public decimal already_amt
        {
            get { return _already_amt; }
            set { _already_amt = value; }
        }

        /// <summary>
        /// 单据编码
        /// </summary>
        public string voucher_no
        {
            get { return _voucher_no; }
            set { _voucher_no = value; }
        }

        /// <summary>
        /// 选定标志
        /// </summary>
        public string chr_selected
        {
            get { return _chr_selected; }
            set { _chr_selected = value; }
        }

        /// <summary>
        /// 其他方式金额
        /// </summary>
        public decimal other_amt
        {
            get { return _other_amt; }
            set { _other_amt = value; }
        }

        /// <summary>
        /// 币种编码
        /// </summary>
        public string coin_no
        {
            get { return _coin_no; }
            set { _coin_no = value; }
        }

        /// <summary>
        /// 备用1
        /// </summary>
        public string other1
        {
            get { return _other1; }
            set { _other1 = value; }
        }

        /// <summary>
        /// 收款单号
        /// </summary>
        public string other2
        {
            get { return _other2; }
            set { _other2 = value; }
        }

        /// <summary>
        /// 备3（13为优惠券，21为外币支付明细标识）
        /// </summary>
        public string other3
        {
            get { return _other3; }
            set { _other3 = value; }
        }

        /// <summary>
        /// 数字备用1
        /// </summary>
        public decimal num1
        {
            get { return _num1; }
            set { _num1 = value; }
        }

        /// <summary>
        /// 数字备用2
        /// </summary>
        public decimal num2
        {
            get { return _num2; }
            set { _num2 = value; }
        }

        /// <summary>
        /// 分店编码
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        /// <summary>
        /// 业务发生金额
        /// </summary>
        public decimal should_amt
        {
            get { return _should_amt; }
            set { _should_amt = value; }
        }

        /// <summary>
        /// 优惠率
        /// </summary>
        public decimal discount
        {
            get { return _discount; }
            set { _discount = value; }
        }

        /// <summary>
        /// 本币业务金额
        /// </summary>
        public decimal? sheet_amt_native
        {
            get { return _sheet_amt_native; }
            set { _sheet_amt_native = value; }
        }

        /// <summary>
        /// 入帐日期
        /// </summary>
        public DateTime? acc_date
        {
            get { return _acc_date; }
            set { _acc_date = value; }
        }

        /// <summary>
        /// 税金
        /// </summary>
        public decimal tax_amt
        {
            get { return _tax_amt; }
            set { _tax_amt = value; }
        }

        /// <summary>
        /// 业务项目编码
        /// </summary>
        public string charge_no
        {
            get { return _charge_no; }
            set { _charge_no = value; }
        }

        /// <summary>
        /// 业务项目名称
        /// </summary>
        public string charge_name
        {
            get { return _charge_name; }
            set { _charge_name = value; }
        }

        /// <summary>
        /// 本币优惠券金额
        /// </summary>
        public decimal? sub_amt
        {
            get { return _sub_amt; }
            set { _sub_amt = value; }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark
        {
            get { return _remark; }
            set { _remark = value; }
        }

        /// <summary>
        /// 复核日期
        /// </summary>
        public string review_date
        {
            get { return _review_date; }
            set { _review_date = value; }
        }

        /// <summary>
        /// 业务员
        /// </summary>
        public string order_man
        {
            get { return _order_man; }
            set { _order_man = value; }
        }

        /// <summary>
        /// 记录人
        /// </summary>
        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

        /// <summary>
        /// 平库存数量
        /// </summary>
        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way
        {
            get { return _pay_way; }
            set { _pay_way = value; }
        }

        /// <summary>
        /// 支付方式名称
        /// </summary>
        public string pay_name
        {
            get { return _pay_name; }
            set { _pay_name = value; }
        }

        /// <summary>
        /// 银行名称
        /// </summary>
        public string bank_name
        {
            get { return _bank_name; }
            set { _bank_name = value; }
        }

        /// <summary>
        /// 银行地址
        /// </summary>
        public string bank_address
        {
            get { return _bank_address; }
            set { _bank_address = value; }
        }

        /// <summary>
        /// 银行账号
        /// </summary>
        public string bank_no
        {
            get { return _bank_no; }
            set { _bank_no = value; }
        }

        /// <summary>
        /// 跊团社类型名称
        /// </summary>
        public string agency_cls_name
        {
            get { return _agency_cls_name; }
            set { _agency_cls_name = value; }
        }

        /// <summary>
        /// 导游
        /// </summary>
        public string guide_name
        {
            // guide_name and guide_names are set independently, and assigning one does not update
            // the other.
            get { return _guide_name; }
            set { _guide_name = value; }
        }
        /// <summary>
        /// 人数
        /// </summary>
        public string person_num
        {
            // person_num is text, so a head count arrives unparsed. Code that adds counts together
            // must convert it itself and deal with null or non-numeric values.
            get { return _person_num; }
            set { _person_num = value; }
        }
        /// <summary>
        /// 导游名字信息
        /// </summary>
        public List<string> guide_names
        {
            get { return _guide_names; }
            set { _guide_names = value; }
        }
    }
}
