/*
 * Exposes the direct-transfer and delivery settings as one method per system variable, each call
 * going through a settings service held by the instance. Methods that return bool use
 * ShowSysVarId. Those that return string use GetSystemValByVarId with "0" as the default, which
 * leaves the meaning of each value to the caller.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Implement
{
    /// <summary>
    /// 直调/配送参数, read from the system settings on every call.
    /// </summary>
    public class DOSetting : IDOSetting
    {
        /// <summary>
        /// Created once per instance and protected, so the derived setting classes (AP, DI, MD)
        /// read their own variables through this same service.
        /// </summary>
        protected readonly ISysSettingService SysSetting = new SysSettingService();

        public bool TransApprArea() { return SysSetting.ShowSysVarId("trans_appr_area"); }

        public bool TransApprHQ() { return SysSetting.ShowSysVarId("trans_appr_hq"); }

        public bool GarritixInOut() { return SysSetting.ShowSysVarId("garritix_in_out"); }

        /// <summary>
        /// The bool form of garritix_fast_in; MDSetting.GetFastInFlag returns the raw string of the
        /// same variable and can read it through the cache.
        /// </summary>
        public bool GarritixFastIn() { return SysSetting.ShowSysVarId("garritix_fast_in"); }

        /// <summary>
        /// Returns the raw value, not a bool; MDSetting turns it into a switch that is on for any
        /// value other than "0", so the default "0" reads as off.
        /// </summary>
        public string NoPriceWarning() { return SysSetting.GetSystemValByVarId("no_price_warning", "0"); }

        public bool AutoCalcPrice() { return SysSetting.ShowSysVarId("do_auto_calc_price"); }

        public bool IgnoreItemBatch() { return SysSetting.ShowSysVarId("do_ignore_item_batch"); }

        public bool DySheetOne() { return SysSetting.ShowSysVarId("dy_sheet_one"); }

        public bool DoAlertDy() { return SysSetting.ShowSysVarId("do_alert_dy"); }

        public bool AreaGarritixInOut() { return SysSetting.ShowSysVarId("area_garritix_in_out"); }

        public bool NeedGoodOpenBranch() { return SysSetting.ShowSysVarId("need_good_open_branch"); }

        public bool ApSheetOnce() { return SysSetting.ShowSysVarId("ap_sheet_once"); }

        public bool DOReferPrice() { return SysSetting.ShowSysVarId("do_refer_price"); }

        /// <summary>
        /// This method and the next two also return the raw string, with "0" as the default.
        /// </summary>
        public string ShowNotPrintStyle() { return SysSetting.GetSystemValByVarId("do_show_not_print_style", "0"); }

        public string PromptPreStockZero() { return SysSetting.GetSystemValByVarId("do_prompt_pre_stock_zero", "0"); }

        public string DoPriceCompare() { return SysSetting.GetSystemValByVarId("do_price_compare", "0"); }

        public bool ColdChainFunc() { return SysSetting.ShowSysVarId("cold_chain_func"); }

        public bool TransferInChainStores() { return SysSetting.ShowSysVarId("transfer_in_chain_stores"); }

        public bool DOOnlyHead() { return SysSetting.ShowSysVarId("do_only_head"); }

        public bool DoCheck() { return SysSetting.ShowSysVarId("do_check"); }

        public bool OnlyShowAreaBranch() { return SysSetting.ShowSysVarId("only_show_area_branch"); }

        public bool TryChangeBySheet() { return SysSetting.ShowSysVarId("try_change_by_sheet"); }
    }
}
