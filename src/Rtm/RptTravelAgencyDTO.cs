/*
 * Carries one travel agency's editable data between the client and the service as plain get/set
 * pairs over backing fields, on top of BaseEntityDTO. Codes and their display names are separate
 * strings. When the service builds an entity from this DTO, it copies the codes plus the contact
 * and bank details, but not agency_cls_name, province_name, pay_name or parent_agency_name.
 * parent_agency_no is stored as the entity's parent_agency.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Holds state only; no property checks or changes its value on assignment.
    /// </summary>
    public class RptTravelAgencyDTO: BaseEntityDTO
    {
        /// <summary>
        /// 旅行社编码
        /// </summary>		
        private string _agency_no;
        /// <summary>
        /// On insert, an empty value triggers automatic numbering; otherwise the value must be
        /// exactly four characters. If a parent is given, the parent's code is put in front, so
        /// "0003" under parent "0001" is saved as "00010003".
        /// </summary>
        public string agency_no
        {
            get { return _agency_no; }
            set { _agency_no = value; }
        }
        /// <summary>
        /// 旅行社名称
        /// </summary>		
        private string _agency_name;
        public string agency_name
        {
            get { return _agency_name; }
            set { _agency_name = value; }
        }
        /// <summary>
        /// 旅行社分类
        /// </summary>		
        private string _agency_cls_no;
        /// <summary>
        /// Must match an existing class code after trimming when inserting; it must not be null
        /// there, because the service trims it.
        /// </summary>
        public string agency_cls_no
        {
            get { return _agency_cls_no; }
            set { _agency_cls_no = value; }
        }
        /// <summary>
        /// 旅行社分类名称
        /// </summary>		
        private string _agency_cls_name;
        /// <summary>
        /// Display text only; the service ignores it when building an entity.
        /// </summary>
        public string agency_cls_name
        {
            get { return _agency_cls_name; }
            set { _agency_cls_name = value; }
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
        /// 省份
        /// </summary>		
        private string _province_no;
        /// <summary>
        /// Checked on insert against province records after trimming, so a null value cannot pass
        /// that step.
        /// </summary>
        public string province_no
        {
            get { return _province_no; }
            set { _province_no = value; }
        }
        /// <summary>
        /// 省份名称
        /// </summary>		
        private string _province_name;
        public string province_name
        {
            get { return _province_name; }
            set { _province_name = value; }
        }
        /// <summary>
        /// 地址
        /// </summary>		
        private string _address;
        public string address
        {
            get { return _address; }
            set { _address = value; }
        }
        /// <summary>
        /// 联系人
        /// </summary>		
        private string _contact_person;
        public string contact_person
        {
            get { return _contact_person; }
            set { _contact_person = value; }
        }
        /// <summary>
        /// 联系电话
        /// </summary>		
        private string _phone;
        /// <summary>
        /// Used by ValidatePhoneOrName to find clashing agencies; an empty phone is not counted as
        /// a match.
        /// </summary>
        public string phone
        {
            get { return _phone; }
            set { _phone = value; }
        }
        /// <summary>
        /// 开户行
        /// </summary>		
        private string _bank_name;
        public string bank_name
        {
            get { return _bank_name; }
            set { _bank_name = value; }
        }
        /// <summary>
        /// 开户行地址
        /// </summary>		
        private string _bank_address;
        public string bank_address
        {
            get { return _bank_address; }
            set { _bank_address = value; }
        }
        /// <summary>
        /// 银行账号
        /// </summary>		
        private string _bank_cardno;
        public string bank_cardno
        {
            get { return _bank_cardno; }
            set { _bank_cardno = value; }
        }
        /// <summary>
        /// 付款方式
        /// </summary>		
        private string _pay_way;
        public string pay_way
        {
            get { return _pay_way; }
            set { _pay_way = value; }
        }
        /// <summary>
        /// 付款方式名称
        /// </summary>		
        private string _pay_name;
        /// <summary>
        /// Display text only; only pay_way is copied into the entity.
        /// </summary>
        public string pay_name
        {
            get { return _pay_name; }
            set { _pay_name = value; }
        }
        /// <summary>
        /// 上级旅行社
        /// </summary>		
        private string _parent_agency_no;
        /// <summary>
        /// Copied into the entity's parent_agency. On insert it must name an existing agency, and
        /// on edit it must differ from agency_no.
        /// </summary>
        public string parent_agency_no
        {
            get { return _parent_agency_no; }
            set { _parent_agency_no = value; }
        }
        /// <summary>
        /// 上级旅行社名称
        /// </summary>		
        private string _parent_agency_name;
        public string parent_agency_name
        {
            get { return _parent_agency_name; }
            set { _parent_agency_name = value; }
        }
    }
}
