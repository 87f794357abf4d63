/*
 * Holds one row of a sale flow report as a plain data carrier derived from BaseReportDTO. Each
 * property wraps a private backing field with no validation, defaulting or computation, so later
 * readers see exactly what the query or caller assigned. Prices, amounts, quantities and the
 * discount are nullable decimals, so a missing value stays null rather than becoming zero. Codes
 * and names are strings. The three date properties are tagged to use EvmetorDateTimeConverter
 * whenever Newtonsoft.Json reads or writes them.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Adds only get/set pairs over its own fields to whatever BaseReportDTO supplies, so instances
    /// hold state and run no logic on assignment.
    /// </summary>
    public class RptSOrderSaleFlowDTO : BaseReportDTO
    {
        /// <summary>
        /// 流水号
        /// </summary>		
        private string _flow_no;
        /// <summary>
        /// Stored exactly as assigned; nothing here trims, pads or checks the format, so sorting or
        /// grouping on this value sees the raw text.
        /// </summary>
        public string flow_no
        {
            get { return _flow_no; }
            set { _flow_no = value; }
        }
        /// <summary>
        /// 门店编码
        /// </summary>		
        private string _branch_no;
        /// <summary>
        /// Set independently of branch_name; nothing in the class keeps a code and its display name
        /// consistent with each other.
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        /// <summary>
        /// 门店名称
        /// </summary>		
        private string _branch_name;
        /// <summary>
        /// A display value only; changing it never updates branch_no.
        /// </summary>
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }
        /// <summary>
        /// 选配件编码
        /// </summary>		
        private string _item_no;
        /// <summary>
        /// Like the other codes, kept as raw text with no lookup against item data.
        /// </summary>
        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }

        /// <summary>
        /// 单位编码
        /// </summary>		
        private string _unit_no;
        /// <summary>
        /// Free text; no conversion between units happens in this class.
        /// </summary>
        public string unit_no
        {
            get { return _unit_no; }
            set { _unit_no = value; }
        }
        /// <summary>
        /// 规格编码
        /// </summary>		
        private string _spec_name;
        public string spec_name
        {
            get { return _spec_name; }
            set { _spec_name = value; }
        }
        /// <summary>
        /// 供应商名称
        /// </summary>		
        private string _sup_name;
        /// <summary>
        /// Set independently of supcust_no; the class does not tie a supplier name to its code.
        /// </summary>
        public string sup_name
        {
            get { return _sup_name; }
            set { _sup_name = value; }
        }

        /// <summary>
        /// 品牌编码
        /// </summary>		
        private string _item_brand;
        public string item_brand
        {
            get { return _item_brand; }
            set { _item_brand = value; }
        }
        /// <summary>
        /// 品牌名称
        /// </summary>		
        private string _item_brandname;
        /// <summary>
        /// Set independently of item_brand, so the two can disagree if a caller assigns only one.
        /// </summary>
        public string item_brandname
        {
            get { return _item_brandname; }
            set { _item_brandname = value; }
        }
        /// <summary>
        /// 成本单价
        /// </summary>		
        private decimal? _source_price;
        /// <summary>
        /// Nullable, so null means no value was supplied. C# lifts arithmetic on nullable decimals,
        /// so source_price * sale_qty gives 10 for 2.5 and 4, but null if either side is null.
        /// </summary>
        public decimal? source_price
        {
            get { return _source_price; }
            set { _source_price = value; }
        }
        /// <summary>
        /// 成本金额
        /// </summary>		
        private decimal? _source_amt;
        /// <summary>
        /// Kept apart from source_price and sale_qty; the class never computes it, so a total that
        /// differs from price times quantity is stored as is.
        /// </summary>
        public decimal? source_amt
        {
            get { return _source_amt; }
            set { _source_amt = value; }
        }
        /// <summary>
        /// 销售单价
        /// </summary>		
        private decimal? _sale_price;
        /// <summary>
        /// Holds whatever unit price the caller assigns; no rounding or scale is applied here.
        /// </summary>
        public decimal? sale_price
        {
            get { return _sale_price; }
            set { _sale_price = value; }
        }
        /// <summary>
        /// 销售数量
        /// </summary>		
        private decimal? _sale_qty;
        /// <summary>
        /// A nullable decimal, so fractional quantities can be held, and so can negative ones;
        /// nothing here limits the sign or range.
        /// </summary>
        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }
        /// <summary>
        /// 销售金额
        /// </summary>		
        private decimal? _sale_amt;
        /// <summary>
        /// Not derived from sale_price and sale_qty; a report that needs price times quantity must
        /// compute it itself or trust this stored figure.
        /// </summary>
        public decimal? sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }
        /// <summary>
        /// 销售方式
        /// </summary>		
        private string _sell_way;
        /// <summary>
        /// An unconstrained string; any code or text assigned is kept without checking against a
        /// list of allowed values.
        /// </summary>
        public string sell_way
        {
            get { return _sell_way; }
            set { _sell_way = value; }
        }
        /// <summary>
        /// 进价单价
        /// </summary>		
        private decimal? _in_price;
        /// <summary>
        /// Independent of source_price; the two unit prices are separate fields, and neither is
        /// derived from the other.
        /// </summary>
        public decimal? in_price
        {
            get { return _in_price; }
            set { _in_price = value; }
        }
        /// <summary>
        /// 进价金额
        /// </summary>		
        private decimal? _in_amt;
        /// <summary>
        /// Stored, not computed, in the same way as source_amt and sale_amt.
        /// </summary>
        public decimal? in_amt
        {
            get { return _in_amt; }
            set { _in_amt = value; }
        }
        /// <summary>
        /// 录单员编码
        /// </summary>		
        private string _oper_id;
        /// <summary>
        /// Set independently of oper_name; the pair is not kept in step by this class.
        /// </summary>
        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }
        /// <summary>
        /// 录单员
        /// </summary>		
        private string _oper_name;
        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }
        /// <summary>
        /// 营业员编码
        /// </summary>		
        private string _sale_man;
        /// <summary>
        /// Set independently of sale_name.
        /// </summary>
        public string sale_man
        {
            get { return _sale_man; }
            set { _sale_man = value; }
        }
        /// <summary>
        /// 营业员
        /// </summary>		
        private string _sale_name;
        public string sale_name
        {
            get { return _sale_name; }
            set { _sale_name = value; }
        }

        /// <summary>
        /// 录单日期
        /// </summary>		
        private DateTime? _oper_date;
        /// <summary>
        /// Newtonsoft.Json uses this converter both when serializing and when deserializing this
        /// property, so the date's text form comes from EvmetorDateTimeConverter and not from the
        /// serializer's default.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        /// <summary>
        /// 选配件编号
        /// </summary>		
        private string _item_subno;
        /// <summary>
        /// A separate field from item_no; assigning one leaves the other unchanged.
        /// </summary>
        public string item_subno
        {
            get { return _item_subno; }
            set { _item_subno = value; }
        }
        /// <summary>
        /// 选配件分类
        /// </summary>		
        private string _item_clsname;
        /// <summary>
        /// Set independently of item_clsno; nothing links the class name to the class code.
        /// </summary>
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }
        /// <summary>
        /// 选配件名称
        /// </summary>		
        private string _item_name;
        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }
        /// <summary>
        /// 规格型号
        /// </summary>		
        private string _item_size;
        public string item_size
        {
            get { return _item_size; }
            set { _item_size = value; }
        }
        /// <summary>
        /// 会员编码
        /// </summary>		
        private string _vip_no;
        /// <summary>
        /// Set independently of card_no and vip_name; a row can carry any mix of these member
        /// fields, including none.
        /// </summary>
        public string vip_no
        {
            get { return _vip_no; }
            set { _vip_no = value; }
        }
        /// <summary>
        /// 卡号
        /// </summary>		
        private string _card_no;
        /// <summary>
        /// Plain text with no format check on assignment.
        /// </summary>
        public string card_no
        {
            get { return _card_no; }
            set { _card_no = value; }
        }
        /// <summary>
        /// 会员姓名
        /// </summary>		
        private string _vip_name;
        public string vip_name
        {
            get { return _vip_name; }
            set { _vip_name = value; }
        }
        /// <summary>
        /// 供应商编码
        /// </summary>		
        private string _supcust_no;
        public string supcust_no
        {
            get { return _supcust_no; }
            set { _supcust_no = value; }
        }
        /// <summary>
        /// 选配件类别
        /// </summary>		
        private string _item_clsno;
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }
        /// <summary>
        /// 备注
        /// </summary>		
        private string _memo;
        public string memo
        {
            get { return _memo; }
            set { _memo = value; }
        }
        /// <summary>
        /// 退单
        /// </summary>		
        private string _ret_memo;
        public string ret_memo
        {
            get { return _ret_memo; }
            set { _ret_memo = value; }
        }
        /// <summary>
        /// 优惠
        /// </summary>		
        private decimal? _discount;
        /// <summary>
        /// Nullable like the other money fields; null and 0 stay different values, so code that
        /// sums discounts must decide how to treat null.
        /// </summary>
        public decimal? discount
        {
            get { return _discount; }
            set { _discount = value; }
        }
        /// <summary>
        /// 标准码
        /// </summary>		
        private string _item_barcode;
        public string item_barcode
        {
            get { return _item_barcode; }
            set { _item_barcode = value; }
        }
        /// <summary>
        /// 生产日期
        /// </summary>		
        private DateTime? _produce_date;
        /// <summary>
        /// Uses the same converter as oper_date, so all three dates here share one serialized text
        /// format.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date
        {
            get { return _produce_date; }
            set { _produce_date = value; }
        }

        /// <summary>
        /// 有效日期
        /// </summary>		
        private DateTime? _valid_date;
        /// <summary>
        /// Nothing in the class checks that valid_date falls after produce_date; both are stored as
        /// given.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date
        {
            get { return _valid_date; }
            set { _valid_date = value; }
        }
        /// <summary>
        /// 销售单号
        /// </summary>		
        private string _voucher_no;
        /// <summary>
        /// Set independently of plan_no; the class does not relate the two order numbers.
        /// </summary>
        public string voucher_no
        {
            get { return _voucher_no; }
            set { _voucher_no = value; }
        }
        /// <summary>
        /// 母单号
        /// </summary>		
        private string _plan_no;
        public string plan_no
        {
            get { return _plan_no; }
            set { _plan_no = value; }
        }
        /// <summary>
        /// 发货方式
        /// </summary>		
        private string _delivery_mode;
        public string delivery_mode
        {
            get { return _delivery_mode; }
            set { _delivery_mode = value; }
        }
        /// <summary>
        /// 是否支付
        /// </summary>		
        private string _paystatus;
        /// <summary>
        /// A string, not a boolean, so any text assigned is kept as is and never converted to true
        /// or false here.
        /// </summary>
        public string paystatus
        {
            get { return _paystatus; }
            set { _paystatus = value; }
        }

        /// <summary>
        /// 项目主体
        /// </summary>		
        private string _pro_code1;
        /// <summary>
        /// pro_code1 and pro_code2 carry the same summary text but are separate fields; writing one
        /// never changes the other.
        /// </summary>
        public string pro_code1
        {
            get { return _pro_code1; }
            set { _pro_code1 = value; }
        }
        /// <summary>
        /// 项目主体
        /// </summary>		
        private string _pro_code2;
        public string pro_code2
        {
            get { return _pro_code2; }
            set { _pro_code2 = value; }
        }
        /// <summary>
        /// 卡号
        /// </summary>		
        private string _pro_code3;
        /// <summary>
        /// Carries the same summary text as card_no, yet it is separate storage; the two are never
        /// synchronized.
        /// </summary>
        public string pro_code3
        {
            get { return _pro_code3; }
            set { _pro_code3 = value; }
        }
        /// <summary>
        /// 拍照照片
        /// </summary>		
        private string _pro_code4;
        /// <summary>
        /// Held as a plain string; the class does not load, check or convert whatever it refers to.
        /// </summary>
        public string pro_code4
        {
            get { return _pro_code4; }
            set { _pro_code4 = value; }
        }
        /// <summary>
        /// 身份证照片
        /// </summary>		
        private string _pro_code5;
        /// <summary>
        /// Same handling as pro_code4: a plain string stored without any checks.
        /// </summary>
        public string pro_code5
        {
            get { return _pro_code5; }
            set { _pro_code5 = value; }
        }
        /// <summary>
        /// 新行
        /// </summary>		
        private string _pro_code6;
        /// <summary>
        /// The last of six independent pro_code strings; none of them is read or set by any logic
        /// in this class.
        /// </summary>
        public string pro_code6
        {
            get { return _pro_code6; }
            set { _pro_code6 = value; }
        }
    }
}
