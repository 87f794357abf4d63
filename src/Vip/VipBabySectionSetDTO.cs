using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Every field is a string. Start and end hold numbers as text when they come from the
    /// database, and text such as "3天" after export.
    /// </summary>
    public class VipBabySectionSetDTO:BaseReportDTO
    {
        /// <summary>
        /// 区间编码
        /// </summary>
        public string section_id { get; set; }

        /// <summary>
        /// 宝宝月龄区间名称
        /// </summary>
        public string section_name { get; set; }

        /// <summary>
        /// 是否孕期
        /// </summary>
        public string preg_type { get; set; }

        /// <summary>
        /// 区间时间类型
        /// </summary>
        public string time_type { get; set; }

        /// <summary>
        /// 宝宝区间起始
        /// </summary>
        public string section_start { get; set; }

        /// <summary>
        /// 宝宝区间结束
        /// </summary>
        public string section_end { get; set; }
        
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        
        
        
    }
}
