namespace EVMETOR.ESHOP5.Application.Phone.GuideInfo
{
   /// <summary>
   /// Plain data carrier for one guide record. Every property passes its value straight through to
   /// a private field with no checks or conversion, so whatever a caller assigns, including null or
   /// an empty string, is what a later read returns.
   /// </summary>
   public class MGuideDTO
    {
        /// <summary>
        /// Backing fields, one per public property below. Each property reads and writes only its
        /// own field, and each string field stays null until its property is set.
        /// </summary>
        private string _guide_no;
        private string _guide_name;
        private string _sex;
        private string _phone;
        private string _branch_no;
        private string _agency_no;
        private string _guide_cls_no;
        /// <summary>
        /// Held as free text; no set of allowed values is enforced here.
        /// </summary>
        private string _pay_way;
        private string _bank_name;
        private string _bank_address;
        /// <summary>
        /// Nullable, so an unset discount reads as null rather than 0, and callers must tell the
        /// two apart before doing arithmetic: in C#, null plus 5m yields null, not 5.
        /// </summary>
        private decimal? _sale_discount;
        private string _memo;
        /// <summary>
        /// Exposed by the last property, bank_cardno. Like the other strings, it is stored without
        /// validation.
        /// </summary>
        private string _bank_cardno;
        /// <summary>
        /// 导游编码
        /// </summary>
        public string guide_no { get { return _guide_no; } set { _guide_no = value; } }
        /// <summary>
        /// 导游姓名
        /// </summary>
        public string guide_name { get { return _guide_name; } set { _guide_name = value; } }
        /// <summary>
        /// 性别代码
        /// </summary>
        public string sex { get { return _sex; } set { _sex = value; } }
        /// <summary>
        /// 手机号码
        /// </summary>
        public string phone { get { return _phone; } set { _phone = value; } }
        /// <summary>
        /// 分店代码
        /// </summary>
        public string branch_no { get { return _branch_no; } set { _branch_no = value; } }
        /// <summary>
        /// 旅行社代码
        /// </summary>
        public string agency_no { get { return _agency_no; } set { _agency_no = value; } }
        /// <summary>
        /// 导游类型代码
        /// </summary>
        public string guide_cls_no { get { return _guide_cls_no; } set { _guide_cls_no = value; } }
        /// <summary>
        /// 结算方式
        /// </summary>
        public string pay_way { get { return _pay_way; } set { _pay_way = value; } }
        /// <summary>
        /// 开户银行
        /// </summary>
        public string bank_name { get { return _bank_name; } set { _bank_name = value; } }
        /// <summary>
        /// 开户地址
        /// </summary>
        public string bank_address { get { return _bank_address; } set { _bank_address = value; } }
        /// <summary>
        /// 导游优惠
        /// </summary>
        public decimal? sale_discount { get { return _sale_discount; } set { _sale_discount = value; } }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get { return _memo; } set { _memo = value; } }
        /// <summary>
        /// 账户
        /// </summary>
        public string bank_cardno { get { return _bank_cardno; } set { _bank_cardno = value; } }
    }
}
