/*
 * Declares part of the CommonAppService application service, which holds six domain services that
 * its constructor creates directly, so each CommonAppService instance gets its own set of service
 * objects.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        private IOperGrantService _operGrant;
        private ISysSettingService _sysSet;
        private ISupplyService _supSrv;
        private IOperService _operSrv;
        private IBaseCodeService _bcSrv;
        private ICustomerService _cusSrv;
        /// <summary>
        /// Each field is filled with a concrete class built by its parameterless constructor, not
        /// passed in, so callers cannot supply other implementations through this constructor.
        /// </summary>
        public CommonAppService()
        {
            _operGrant = new OperGrantService();
            _sysSet = new SysSettingService();
            _supSrv = new SupplyService();
            _operSrv = new OperService();
            _bcSrv = new BaseCodeService();
            _cusSrv = new CustomerService();
        }
    }
}
