/*
 * Holds one member row of the overview analysis detail: identity and contact fields, the first,
 * second, third and last purchase dates, the managing branch, the join date and the assigned
 * salesperson. Every date is nullable, so a missing value stays null instead of becoming a default
 * date. Each property only reads or writes its backing field.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipOverviewAnalysisDetailDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// Strings default to null and are never trimmed or checked here, so blank and missing
        /// values reach the caller exactly as they were set.
        /// </summary>
        private string _card_id;
        private string _vip_name;
        private string _vip_sex;
        /// <summary>
        /// Nullable, so a member without a recorded birthday keeps null rather than
        /// DateTime.MinValue.
        /// </summary>
        private DateTime? _birthday;
        private string _mobile;
        private string _live_place;
        /// <summary>
        /// These four purchase dates are independent. Nothing here requires saledate_two to follow
        /// saledate_one, or saledate_last to be the latest of them.
        /// </summary>
        private DateTime? _saledate_one;
        private DateTime? _saledate_two;
        private DateTime? _saledate_three;
        private DateTime? _saledate_last;
        /// <summary>
        /// Branch number and name are separate fields, and this class does not keep them consistent
        /// with each other.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private DateTime? _oper_date;
        /// <summary>
        /// Salesperson id and name are stored side by side and set independently.
        /// </summary>
        private string _sale_id;
        private string _sale_name;

        /// <summary>
        /// 会员编号
        /// </summary>
        /// <returns></returns>
        public string card_id
        {
            get { return _card_id; }
            set { _card_id = value; }
        }

        /// <summary>
        /// 会员姓名
        /// </summary>
        /// <returns></returns>
        public string vip_name
        {
            get { return _vip_name; }
            set { _vip_name = value; }
        }

        /// <summary>
        /// 会员性别
        /// </summary>
        /// <returns></returns>
        public string vip_sex
        {
            get { return _vip_sex; }
            set { _vip_sex = value; }
        }

        /// <summary>
        /// 会员生日
        /// </summary>
        /// <returns></returns>
        public DateTime? birthday
        {
            get { return _birthday; }
            set { _birthday = value; }
        }

        /// <summary>
        /// 联系电话
        /// </summary>
        /// <returns></returns>
        public string mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }

        /// <summary>
        /// 联系地址
        /// </summary>
        /// <returns></returns>
        public string live_place
        {
            get { return _live_place; }
            set { _live_place = value; }
        }
        
        /// <summary>
        /// 第一次购买日期
        /// </summary>
        /// <returns></returns>
        public DateTime? saledate_one
        {
            get { return _saledate_one; }
            set { _saledate_one = value; }
        }

        /// <summary>
        /// 第二次购买日期
        /// </summary>
        /// <returns></returns>
        public DateTime? saledate_two
        {
            get { return _saledate_two; }
            set { _saledate_two = value; }
        }

        /// <summary>
        /// 第三次购买日期
        /// </summary>
        /// <returns></returns>
        public DateTime? saledate_three
        {
            get { return _saledate_three; }
            set { _saledate_three = value; }
        }

        /// <summary>
        /// 上次购买日期
        /// </summary>
        /// <returns></returns>
        public DateTime? saledate_last
        {
            get { return _saledate_last; }
            set { _saledate_last = value; }
        }

        /// <summary>
        /// 管理柜台
        /// </summary>
        /// <returns></returns>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        /// <summary>
        /// 管理柜台名称
        /// </summary>
        /// <returns></returns>
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        /// <summary>
        ///  入会日期
        /// </summary>
        /// <returns></returns>
        public DateTime? oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        /// <summary>
        /// 专属导购
        /// </summary>
        /// <returns></returns>
        public string sale_id
        {
            get { return _sale_id; }
            set { _sale_id = value; }
        }

        /// <summary>
        /// 专属导购
        /// </summary>
        /// <returns></returns>
        public string sale_name
        {
            get { return _sale_name; }
            set { _sale_name = value; }
        }

        /// <summary>
        /// Sets nothing, leaving every string and date null.
        /// </summary>
        public RptVipOverviewAnalysisDetailDTO()
        {
        }
    }
}
