/*
 * Carries one narrator's settings record as a data transfer object derived from BaseEntityDTO.
 * Each public snake_case property reads and writes its own private backing field directly, with no
 * checks. The length and range limits noted in the property comments are therefore not enforced
 * here. Only oper_date carries a Newtonsoft.Json converter attribute.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 解析員設定檔。
    /// </summary>
    public class NarratorDTO : BaseEntityDTO
    {
        /// <summary>
        /// 解析員編號  //2位數自訂數字或代碼,ex:95
        /// </summary>
        public string narrator_no
        {
            get { return narratorNo; }
            // Any string is stored as given, including null or a value longer than two characters.
            set { narratorNo = value; }
        }
        private string narratorNo;

        /// <summary>
        /// 解析員名稱 //1~20碼
        /// </summary>
        public string narrator_name
        {
            get { return narratorName; }
            set { narratorName = value; }
        }
        private string narratorName;

        /// <summary>
        /// 廠商編號  //1~10碼自訂文數字或公司統一編號。
        /// </summary>
        public string company
        {
            get { return companyNo; }
            set { companyNo = value;}
        }
        private string companyNo;

        /// <summary>
        /// 性別
        /// </summary>
        public string sex
        {
            get { return sexValue; }
            set { sexValue = value;}
        }
        private string sexValue;

        /// <summary>
        /// 分行編號 //000~999
        /// </summary>
        public string branch_no
        {
            get { return branchNo; }
            // A string keeps leading zeros, so a code such as 007 stays three characters; the 000
            // to 999 range is not checked here.
            set { branchNo = value;}
        }
        private string branchNo;

        /// <summary>
        /// 分行名稱  //1~20碼
        /// </summary>
        public string branch_name
        {
            get { return branchName; }
            set { branchName = value;}
        }
        private string branchName;

        /// <summary>
        /// 連絡電話 //0~20碼,數字文字自訂或聯絡電話。
        /// </summary>
        public string phone
        {
            get { return phoneNo; }
            set { phoneNo = value;}
        }
        private string phoneNo;

        /// <summary>
        /// 備註欄 
        /// </summary>
        public string memo
        {
            get { return memoText; }
            set { memoText = value;}
        }
        private string memoText;

        /// <summary>
        /// 最後變更設定人員 Null
        /// </summary>
        public string oper_id
        {
            get { return operId; }
            set { operId = value;}
        }
        private string operId;

        /// <summary>
        /// 最後變更時間 Null
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date
        {
            // Null means no change time is held; a set value goes through EvmetorDateTimeConverter
            // when Newtonsoft.Json serializes this object, instead of the library's default date
            // handling.
            get { return operDate; }
            set { operDate = value;}
        }
        private DateTime? operDate;
    }
}
