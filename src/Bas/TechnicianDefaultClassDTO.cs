using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 技师上下班DTO
    /// </summary>
    public class TechnicianDefaultClassDTO
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public decimal? flow_id { get; set; }
        /// <summary>
        /// 技师编号
        /// </summary>
        public string technician_no { get; set; }
        /// <summary>
        /// 技师姓名
        /// </summary>
        public string technician_name { get; set; }
        /// <summary>
        /// 星期一
        /// </summary>
        public decimal? we_mon { get; set; }
        /// <summary>
        /// Display name for the Monday value; nothing shown here keeps it in step with we_mon, so
        /// both must be set together.
        /// </summary>
        public string we_mon_name { get; set; }
        /// <summary>
        /// 星期二
        /// </summary>
        public decimal? we_tues { get; set; }
        /// <summary>
        /// Display name paired with we_tues.
        /// </summary>
        public string we_tues_name { get; set; }
        /// <summary>
        /// 星期三
        /// </summary>
        public decimal? we_wed { get; set; }
        /// <summary>
        /// Display name paired with we_wed.
        /// </summary>
        public string we_wed_name { get; set; }
        /// <summary>
        /// 星期四
        /// </summary>
        public decimal? we_thur { get; set; }
        /// <summary>
        /// Display name paired with we_thur.
        /// </summary>
        public string we_thur_name { get; set; }
        /// <summary>
        /// 星期五
        /// </summary>
        public decimal? we_fri { get; set; }
        /// <summary>
        /// Display name paired with we_fri.
        /// </summary>
        public string we_fri_name { get; set; }
        /// <summary>
        /// 星期六
        /// </summary>
        public decimal? we_sat { get; set; }
        /// <summary>
        /// Display name paired with we_sat.
        /// </summary>
        public string we_sat_name { get; set; }
        /// <summary>
        /// 星期日
        /// </summary>
        public decimal? we_sun { get; set; }
        /// <summary>
        /// Display name paired with we_sun.
        /// </summary>
        public string we_sun_name { get; set; }

        /// <summary>
        /// Row version bytes carried with the DTO so an update can be matched to the row it was
        /// read from.
        /// </summary>
        public Byte[] time_stamp { get; set; }

    }

}
