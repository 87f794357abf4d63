/*
 * Holds three system setting values as strings, filled by position in QuerySetting.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vas
{
    /// <summary>
    /// 增值子项参数设置DTO
    /// </summary>
    public class VASSettingDTO : BaseReportDTO
    {
        public string is_price_auto { get; set; }

        public string lend_ret_once { get; set; }

        public string lend_limit_day { get; set; }
    }
}
