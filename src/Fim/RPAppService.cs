/*
 * Declares RPAppService on the generic sheet base with RPValidator as its validator, and creates
 * in the constructor the sheet number, system setting, branch, VIP and login services that the
 * other part of the class uses for numbering, settings, card lookups and branch checks.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using EVMETOR.ISHOP4.BLL;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RPAppService : BaseSheetAppService<RPMasterDTO, RPDetailDTO, RPOrderDTO, t_fm_recpay_master, t_fm_recpay_detail>
    {
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;
        private IBranchService _branchSrv;
        private IVipService _vipSrv;
        private ILogInService _loginSrv;
        
        public RPAppService()
            : base(new RPValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
            _branchSrv = new BranchService();
            _vipSrv = new VipService();
            _loginSrv = new LoginService();
        }

        public bool SupcustAsyncVip
        {
            // Asks the settings service on every read; no value is kept in this class.
            get { return _sysSetSrv.SupcustAsyncVip(); }
        }
    }
}
