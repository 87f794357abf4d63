/*
 * Defines a member policy-support report service bound to a per-row DTO holding member sex, brand,
 * unit, supplier and retail figures; the service itself only creates and keeps a VIP settings
 * service, with report behaviour coming from its generic base class.
 */
using System.Data.Entity.Infrastructure;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System.Data.SqlClient;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员政策支持报表
    /// </summary>
    public class RptVipPolicySupportSexAppService : BaseReportAppService<RptVipPolicySupportSexAmtDTO>
    {

        /// <summary>
        /// Set once in the constructor; the field is not readonly, so other members of the class
        /// could still replace it.
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RptVipPolicySupportSexAppService()
        {
            // Built directly rather than passed in, so each report service instance gets its own
            // new settings service.
            _sysVipSet = new VipSettingService();
        }
    }

    /// <summary>
    /// Row type the service above is bound to through its base class; sale quantity and amount are
    /// nullable decimals, so a row can carry its text fields with no sale figures.
    /// </summary>
    public class RptVipPolicySupportSexAmtDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员性别
        /// </summary>
        public string sex { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 单位编号
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 零售数量
        /// </summary>
        public decimal? sale_qnty { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string main_supcust { get; set; }
    }
}
