namespace EVMETOR.ESHOP5.Application.Phone
{
    using Core;
    using System;

    /// <summary>
    /// One point movement. integral already carries the db_flag sign, and type holds oper_des.
    /// </summary>
    public class MRptVipIntegralRecordDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 日期
        /// </summary>
        public DateTime? date { get; set; }
        /// <summary>
        ///  积分数
        /// </summary>
        public decimal? integral { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string type { get; set; }
    }
}
