using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 会员计次查询 (phone): one approved, still valid count-card sheet of a member.
    /// </summary>
    public class MRVipCountQueryDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string tel_no { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cust_no { get; set; }
        /// <summary>
        /// 服务项目名称
        /// </summary>
        public string Consumer { get; set; }
        /// <summary>
        /// 服务类别名称
        /// </summary>
        public string server_id { get; set; }
        /// <summary>
        /// 剩余次数 (不限 when the service is not counted)
        /// </summary>
        public string ret_num { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 是否不限次数
        /// </summary>
        public string stored_flag { get; set; }
    }
}
