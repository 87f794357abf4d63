/*
 * Declares an item BOM application service whose constructor creates its business-logic helpers
 * and a system-setting service. Also defines a flat data-transfer type for one component line of a
 * combined item.
 */
using System;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Every helper is created per instance in the constructor, so each service object holds its
    /// own set.
    /// </summary>
    public class ItemBomAppService : BaseAppService
    {
        private BDItemInfoBll _BDItemInfoBll;
        private ItemOutBll _sio;
        private PCPriceFlowMasterBll _objPcPriceFlowMasterBll;
        private BDItemElementBll itemElementBll;
        private SYSOperatorLogBll sysLogBll;
        private BDItemCombsplitBll comBll;
        private PCBranchPriceBll pcBranchPriceBll;
        /// <summary>
        /// Being protected, the setting service is reachable from derived services.
        /// </summary>
        protected ISysSettingService _sysSetSrv;
        public ItemBomAppService()
        {
            _BDItemInfoBll = new BDItemInfoBll();
            _sio = new ItemOutBll();
            _objPcPriceFlowMasterBll = new PCPriceFlowMasterBll();
            itemElementBll = new BDItemElementBll();
            sysLogBll = new SYSOperatorLogBll();
            comBll = new BDItemCombsplitBll();
            pcBranchPriceBll = new PCBranchPriceBll();
            _sysSetSrv = new SysSettingService();
        }

    }


    /// <summary>
    /// A plain property bag that links a combined item and one component with quantity, branch and
    /// cost price.
    /// </summary>
    public class ItemBomDetailDTO
    {
        /// <summary>
        /// 组合商品
        /// </summary>
        public string comb_item_no { get; set; }

        public string bom_no { get; set; }

        /// <summary>
        /// 子码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal item_qty { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 机构
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        public decimal cost_price { get; set; }

        public decimal Unit_qty { get; set; }

        /// <summary>
        /// loserate is a nullable DateTime, so a row may carry no value for it.
        /// </summary>
        public DateTime? loserate { get; set; }
    }

}
