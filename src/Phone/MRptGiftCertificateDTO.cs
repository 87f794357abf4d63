/*
 * Holds one report record's values as a plain data object that derives from BasePhoneReportDTO.
 * Each public snake_case property reads and writes its own private backing field with no
 * validation, conversion or side effects. Properties can be set in any order, and any property
 * left unset keeps its default of null.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// DTO 文件
    /// </summary>
    /// <remarks>
    /// 实体描述：礼品券信息统计
    /// </remarks>
    public class MRptGiftCertificateDTO: BasePhoneReportDTO
    {
        /// <summary>
        /// 优惠券号码
        /// </summary>
        private string giftcertNo;
        /// <summary>
        /// The setter stores the value as given, so null or empty strings pass through unchanged,
        /// as they do for every string property below.
        /// </summary>
        public string giftcert_no
        {
            get
            {
                return this.giftcertNo;
            }
            set
            {
                this.giftcertNo = value;
            }
        }
        /// <summary>
        /// 优惠券名称
        /// </summary>
        private string giftcertName;
        public string giftcert_name
        {
            get
            {
                return this.giftcertName;
            }
            set
            {
                this.giftcertName = value;
            }
        }
        /// <summary>
        /// 优惠券类别
        /// </summary>
        private string giftType;
        public string gift_type
        {
            get
            {
                return this.giftType;
            }
            set
            {
                this.giftType = value;
            }
        }
        /// <summary>
        /// 优惠券余额
        /// </summary>
        private Nullable<decimal> giftMoney;
        /// <summary>
        /// Because the type is nullable, null marks an absent amount and stays distinct from 0;
        /// nothing here rejects a negative value.
        /// </summary>
        public Nullable<decimal> gift_money
        {
            get
            {
                return this.giftMoney;
            }
            set
            {
                this.giftMoney = value;
            }
        }
        /// <summary>
        /// 优惠券状态
        /// </summary>
        private string statusValue;
        /// <summary>
        /// Status is a free string, so no set of allowed values is enforced at this level.
        /// </summary>
        public string status
        {
            get
            {
                return this.statusValue;
            }
            set
            {
                this.statusValue = value;
            }
        }
        /// <summary>
        /// 持有人卡号
        /// </summary>
        private string cardId;
        public string card_id
        {
            get
            {
                return this.cardId;
            }
            set
            {
                this.cardId = value;
            }
        }
        /// <summary>
        /// 启用日期
        /// </summary>
        private string beginDate;
        /// <summary>
        /// Dates are kept as strings, so their format is whatever the producer supplies and no
        /// parsing happens here.
        /// </summary>
        public string begin_date
        {
            get
            {
                return this.beginDate;
            }
            set
            {
                this.beginDate = value;
            }
        }
        /// <summary>
        /// 截至日期
        /// </summary>
        private string endDate;
        /// <summary>
        /// Nothing checks that end_date falls after begin_date, and string order matches date order
        /// only for fixed-width formats such as yyyy-MM-dd.
        /// </summary>
        public string end_date
        {
            get
            {
                return this.endDate;
            }
            set
            {
                this.endDate = value;
            }
        }
    }//end MRptGiftCertificateDTO
}//end namespace
