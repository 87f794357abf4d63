/*
 * Holds one row per branch that lays four figure groups side by side, prefixed zc, yx, zh and
 * yywxf. Each group has a current value, a contrast value and a ratio, all as decimals.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipDevelopmentTransformationRealDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        
        /// <summary>
        /// Each prefix repeats the current, contrast and ratio trio that
        /// RptVipDevelopmentTransformationDTO stores once per row alongside a flag. Here all four
        /// groups sit in a single row.
        /// </summary>
        public decimal zc_current_num { get; set; }
        public decimal zc_contrast_num { get; set; }
        public decimal zc_ratio { get; set; }

        public decimal yx_current_num { get; set; }
        public decimal yx_contrast_num { get; set; }
        public decimal yx_ratio { get; set; }

        public decimal zh_current_num { get; set; }
        public decimal zh_contrast_num { get; set; }
        public decimal zh_ratio { get; set; }
        
        public decimal yywxf_current_num { get; set; }
        public decimal yywxf_contrast_num { get; set; }
        /// <summary>
        /// These are non-nullable decimals, so an unset figure reads as 0, not null.
        /// </summary>
        public decimal yywxf_ratio { get; set; }
    }
}
