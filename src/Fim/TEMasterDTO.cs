/*
 * Holds the header values of a sheet as plain properties, each backed by a private field that is
 * read and written without checks. Approval is held in two independent members, the bool
 * isApproved and the string approve_flag, with audit_status as a third text status. No setter
 * updates another, so keeping them consistent is up to the caller. Only work_date carries a JSON
 * converter attribute, so its serialized form follows EvmetorDateTimeConverter while the other
 * members get the serializer's default handling.
 */
using EVMETOR.ESHOP5.Common;
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
/*
 * 代码生成器
 * 源数据表名：T_EE_M
 */
namespace EVMETOR.ESHOP5.Application.Fim
{
    public class TEMasterDTO : BaseSheetMasterDTO
    {
        private bool _isApproved;
        private string _approve_flag;
        private string _agency_no;
        private string _agency_name;
        private string _reception_no;
        private string _confirm_man;
        private string _confirm_manName;
        private DateTime? _work_date;
        private string _pay_way;
        private string _pay_name;
        private string _audit_status;
        private string _bank_name;
        private string _bank_address;
        private string _bank_no;
        private string _agency_cls_name;

        /// <summary>
        /// 审批状态（true已审核、false未审核）
        /// </summary>
        public bool isApproved
        {
            // isApproved defaults to false while approve_flag defaults to null. A new header
            // therefore reads as not approved through the bool but carries no flag text until one
            // is assigned.
            get { return _isApproved; }
            set { _isApproved = value; }
        }

        /// <summary>
        /// 审批状态（0：未审，1：已审）
        /// </summary>
        public string approve_flag
        {
            get { return _approve_flag; }
            set { _approve_flag = value; }
        }

        /// <summary>
        /// 旅行社编码
        /// </summary>
        public string agency_no
        {
            get { return _agency_no; }
            set { _agency_no = value; }
        }

        /// <summary>
        /// 旅行社名称
        /// </summary>
        public string agency_name
        {
            get { return _agency_name; }
            set { _agency_name = value; }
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
        /// 导游
        /// </summary>
        public string confirm_man
        {
            // confirm_man and confirm_manName are assigned separately, and neither is looked up
            // from or derived from the other here.
            get { return _confirm_man; }
            set { _confirm_man = value; }
        }

        /// <summary>
        /// 导游名称
        /// </summary>
        public string confirm_manName
        {
            get { return _confirm_manName; }
            set { _confirm_manName = value; }
        }

        /// <summary>
        /// 出团日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date
        {
            // Being nullable, a missing date stays null instead of falling back to
            // DateTime.MinValue.
            get { return _work_date; }
            set { _work_date = value; }
        }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way
        {
            // The pay, bank and agency members repeat names found on TEDetailDTO. Nothing here
            // copies values between header and detail, so each object holds its own copy, and the
            // two can differ.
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
        /// 审核状态
        /// </summary>
        public string audit_status
        {
            get { return _audit_status; }
            set { _audit_status = value; }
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
    }
}
