/*
 * Carries one member-level detail row for the VIP structure comparison: card number, name, sex,
 * birthday, mobile and address, the first, second, third and last purchase times, and the issuing
 * branch, date and staff member. Each property is a plain get/set over its private field with no
 * validation. The date fields are nullable, so a member with no given purchase or no recorded
 * birthday keeps null rather than DateTime.MinValue.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipStructureComparedAnalysisDetailDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// Strings in this row, the card number included, are stored as given; no trimming or
        /// format check happens here.
        /// </summary>
        private string _card_id;  //会员卡号
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id
        {
            get { return this._card_id; }
            set { this._card_id = value; }
        }

        private string _vip_name;   //姓名
        /// <summary>
        /// 姓名
        /// </summary>
        public string vip_name
        {
            get { return this._vip_name; }
            set { this._vip_name = value; }
        }

        private string _vip_sex;    //性别
        /// <summary>
        /// 性别
        /// </summary>
        public string vip_sex
        {
            get { return this._vip_sex; }
            set { this._vip_sex = value; }
        }

         /// <summary>
         /// Nullable so an unknown birthday stays null; code that formats it must handle the empty
         /// case.
         /// </summary>
         private DateTime? _birthday ;    //生日
        /// <summary>
        /// 生日
        /// </summary>
         public DateTime? birthday
        {
            get { return this._birthday; }
            set { this._birthday = value; }
        }

         private string _mobile;    //手机
         /// <summary>
         /// 手机
         /// </summary>
         public string mobile
         {
             get { return this._mobile; }
             set { this._mobile = value; }
         }

         private string _live_place;    //地址
         /// <summary>
         /// 地址
         /// </summary>
         public string live_place
         {
             get { return this._live_place; }
             set { this._live_place = value; }
         }

         /// <summary>
         /// The three numbered purchase times and saledate_last are independent fields; nothing
         /// here orders them or requires an earlier one to be set before a later one.
         /// </summary>
         private DateTime? _saledate_one;    //初次购物时间
         /// <summary>
         /// 初次购物时间
         /// </summary>
         public DateTime? saledate_one
         {
             get { return this._saledate_one; }
             set { this._saledate_one = value; }
         }

         private DateTime? _saledate_two;    //第二次购物时间
         /// <summary>
         /// 第二次购物时间
         /// </summary>
         public DateTime? saledate_two
         {
             get { return this._saledate_two; }
             set { this._saledate_two = value; }
         }

         private DateTime? _saledate_three;    //第三次购物时间
         /// <summary>
         /// 第三次购物时间
         /// </summary>
         public DateTime? saledate_three
         {
             get { return this._saledate_three; }
             set { this._saledate_three = value; }
         }

         private DateTime? _saledate_last;    //最后一张购物时间
         /// <summary>
         /// 最后一张购物时间
         /// </summary>
         public DateTime? saledate_last
         {
             get { return this._saledate_last; }
             set { this._saledate_last = value; }
         }

         /// <summary>
         /// branch_no and branch_name are separate fields, so the name is not looked up from the
         /// code and the two can disagree if they are set apart.
         /// </summary>
         private string _branch_no;    //发卡门店
         /// <summary>
         /// 发卡门店
         /// </summary>
         public string branch_no
         {
             get { return this._branch_no; }
             set { this._branch_no = value; }
         }

         private string _branch_name;    //发卡门店名称
         /// <summary>
         /// 发卡门店名称
         /// </summary>
         public string branch_name
         {
             get { return this._branch_name; }
             set { this._branch_name = value; }
         }

         /// <summary>
         /// Also nullable, so a card with no recorded issue date reads null.
         /// </summary>
         private DateTime? _oper_date;    //发卡日期
         /// <summary>
         /// 发卡日期
         /// </summary>
         public DateTime? oper_date
         {
             get { return this._oper_date; }
             set { this._oper_date = value; }
         }

         /// <summary>
         /// Pairs with sale_name in the same way: the identifier and the display name are set
         /// independently.
         /// </summary>
         private string _sale_id;    //发卡员工
         /// <summary>
         /// 发卡员工
         /// </summary>
         public string sale_id
         {
             get { return this._sale_id; }
             set { this._sale_id = value; }
         }

         private string _sale_name;    //发卡业务员名称
         /// <summary>
         /// 发卡业务员名称
         /// </summary>
         public string sale_name
         {
             get { return this._sale_name; }
             set { this._sale_name = value; }
         }
    }
}
