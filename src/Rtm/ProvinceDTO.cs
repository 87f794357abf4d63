using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Province code and name pair.
    /// </summary>
    public class ProvinceDTO
    {
		/// <summary>
		/// 省份编码
		/// </summary>
		public string province_no { get; set; }

		/// <summary>
		/// 省份名称
		/// </summary>
		public string province_name { get; set; }
    }
}
