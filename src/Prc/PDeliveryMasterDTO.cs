using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// Plan header. The dates are non-nullable, so a missing value arrives as DateTime.MinValue
    /// rather than null.
    /// </summary>
    public class PDeliveryMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 分店id集合
        /// </summary>
        public string branch_list { get; set; }

        /// <summary>
        /// 企划开始时间；日期 yyyy-MM-dd
        /// </summary>
        public DateTime start_date { get; set; }

        /// <summary>
        /// 企划结束时间；日期 yyyy-MM-dd
        /// </summary>
        public DateTime end_date { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }

        /// <summary>
        /// 是否终止：true终止，false未终止
        /// </summary>
        public bool isStop { get; set; }


    }
}
