/*
 * Provides a common abstract base for purchase-type business document services on top of the
 * generic master/detail base service, with the same six type parameters and constraints. The
 * constructor passes the document validator to the base class. It then creates the
 * purchase-setting, sheet-number, system-setting and operator-grant services that it keeps in
 * private fields.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购类业务单据应用层服务基类
    /// 为所有采购类业务单据提供的通用接口实现
    /// 注：
    /// 1. 参考BaseBusinessAppService的注释
    /// </summary>
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>
        : BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        /// <summary>
        /// 采购设置服务
        /// </summary>
        private IPOSetting _poSetSrv;
        /// <summary>
        /// 发生器服务
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// 系统设置服务
        /// </summary>
        private ISysSettingService _sysSrv;
        /// <summary>
        /// 授权服务
        /// </summary>
        private IOperGrantService _grantSrv;

        /// <summary>
        /// 采购类业务单据应用层服务构造函数
        /// </summary>
        /// <param name="busVal">核心单据校验器</param>
        public PurchaseBusinessAppService(BaseBusinessValidator<TMaster, TDetail> busVal)
            : base(busVal)
        {
            // These four services are created with new rather than passed in. Each derived service
            // instance therefore gets its own set, and they cannot be replaced without editing
            // this constructor.
            _poSetSrv = new POSetting();
            _sheetNoSrv = new SheetNoService();
            _sysSrv = new SysSettingService();
            // The base constructor runs before these assignments, so any code it reaches still
            // sees all four fields as null.
            _grantSrv = new OperGrantService();
        }
    }
}
