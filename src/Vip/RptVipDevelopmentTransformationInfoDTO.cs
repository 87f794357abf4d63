/*
 * Defines the same member report row as the auto-property version, with an explicit private
 * backing field behind each public property. Each getter returns its field and each setter stores
 * the value unchanged, with no validation, trimming or conversion, so null strings and null dates
 * pass straight through. The snake_case properties are the only way to reach the camelCase fields.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipDevelopmentTransformationInfoDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员ID
        /// </summary>
        private string _cardId;
        public string card_id { get => _cardId; set => _cardId = value; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        private string _vipName;
        public string vip_name { get => _vipName; set => _vipName = value; }
        /// <summary>
        /// 会员性别
        /// </summary>
        private string _vipSex;
        public string vip_sex { get => _vipSex; set => _vipSex = value; }
        
        /// <summary>
        /// Nullable, so a member with no recorded birthday holds null rather than DateTime's
        /// default value.
        /// </summary>
        private DateTime? _birthday;
        public DateTime? birthday { get => _birthday; set => _birthday = value; }
        /// <summary>
        /// 手机
        /// </summary>
        private string _mobile;
        public string mobile { get => _mobile; set => _mobile = value; }
        /// <summary>
        /// 通讯地址
        /// </summary>
        private string _livePlace;
        public string live_place { get => _livePlace; set => _livePlace = value; }
        /// <summary>
        /// The first, second, third and last sale dates are separate slots; nothing in this class
        /// keeps them in order or requires the last date to be on or after the others.
        /// </summary>
        private DateTime? _saledateOne;
        /// <summary>
        /// 第一次消费日期
        /// </summary>
        public DateTime? saledate_one { get => _saledateOne; set => _saledateOne = value; }

        private DateTime? _saledateTwo;
        /// <summary>
        /// 第二次消费日期
        /// </summary>
        public DateTime? saledate_two { get => _saledateTwo; set => _saledateTwo = value; }

        private DateTime? _saledateThree;
        /// <summary>
        /// 第三次消费日期
        /// </summary>
        public DateTime? saledate_three { get => _saledateThree; set => _saledateThree = value; }

        private DateTime? _saledateLast;
        /// <summary>
        /// 最后一次消费日期
        /// </summary>
        public DateTime? saledate_last { get => _saledateLast; set => _saledateLast = value; }
        /// <summary>
        /// 首次消费门店no
        /// </summary>
        private string _branchNo;
        /// <summary>
        /// Branch number and branch name are set independently, so nothing here checks that the
        /// name belongs to the number.
        /// </summary>
        public string branch_no { get => _branchNo; set => _branchNo = value; }
        /// <summary>
        /// 首次消费门店名称
        /// </summary>
        private string _branchName;
        public string branch_name { get => _branchName; set => _branchName = value; }
        /// <summary>
        /// 首次会员消费时间
        /// </summary>
        private DateTime? _operDate;
        /// <summary>
        /// Stored apart from saledate_one; no code here ties this first-consumption time to the
        /// first sale date.
        /// </summary>
        public DateTime? oper_date { get => _operDate; set => _operDate = value; }
        /// <summary>
        /// 会员首次消费导购
        /// </summary>
        private string _saleId;
        /// <summary>
        /// Like the branch pair, sale_id and sale_name are not checked against each other.
        /// </summary>
        public string sale_id { get => _saleId; set => _saleId = value; }
        /// <summary>
        /// 首次消费导购姓名
        /// </summary>
        private string _saleName;
        public string sale_name { get => _saleName; set => _saleName = value; }
    }
}
