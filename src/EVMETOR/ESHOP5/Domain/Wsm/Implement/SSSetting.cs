/*
 * Serves the wholesale switches and values through one settings service. Switch methods return
 * ShowSysVarId's answer, text methods return the stored value with "0" as default, and SSValidDay
 * parses its value as a whole number.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;

namespace EVMETOR.ESHOP5.Domain.Wsm.Implement
{
    /// <summary>
    /// 批发参数, read from the system settings on every call.
    /// </summary>
    public class SSSetting : ISSSetting
    {
        /// <summary>
        /// One settings service is created for each SSSetting instance and used by every method.
        /// </summary>
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public bool AutoCalcPrice() { return _sysSetting.ShowSysVarId("ss_auto_calc_price"); }

        public bool Buyerdefault() { return _sysSetting.ShowSysVarId("buyerdefault"); }

        /// <summary>
        /// Returned as stored, not parsed, so callers compare the text themselves.
        /// </summary>
        public string ChangeWeiXinSheet() { return _sysSetting.GetSystemValByVarId("change_wei_xin_sheet", "0"); }

        public bool IgnoreItemBatch() { return _sysSetting.ShowSysVarId("ss_ignore_item_batch"); }

        public bool Iswmusevip() { return _sysSetting.ShowSysVarId("iswmusevip"); }

        public bool PayAfterApprove() { return _sysSetting.ShowSysVarId("pay_after_approve"); }

        public bool PromitLessCredit() { return _sysSetting.ShowSysVarId("promit_less_credit"); }

        /// <summary>
        /// Kept as text like ChangeWeiXinSheet; "0" is returned when the setting is missing.
        /// </summary>
        public string PromptPreStockZero() { return _sysSetting.GetSystemValByVarId("ss_prompt_pre_stock_zero", "0"); }

        public bool PromptPriceBelowCost() { return _sysSetting.ShowSysVarId("prompt_price_below_cost"); }

        public bool RIBySO() { return _sysSetting.ShowSysVarId("ri_by_so"); }

        public bool SOBySS() { return _sysSetting.ShowSysVarId("so_by_ss"); }

        public bool SODisplayPresale() { return _sysSetting.ShowSysVarId("so_display_presale"); }

        public int SSValidDay()
        {
            int value;
            // Spaces are trimmed first, so " 5 " gives 5, while a value that is not a whole
            // number, such as "5d", gives 0.
            return int.TryParse(_sysSetting.GetSystemValByVarId("ss_valid_day", "0").Trim(), out value) ? value : 0;
        }

        public string ShowNotPrintStyle() { return _sysSetting.GetSystemValByVarId("ss_show_not_print_style", "0"); }

        public bool SupcustAsyncVip() { return _sysSetting.ShowSysVarId("supcust_async_vip"); }

        /// <summary>
        /// Returned as text; callers treat "1" as on.
        /// </summary>
        public string VipManageByArea() { return _sysSetting.GetSystemValByVarId("vip_manage_by_area", "0"); }
    }
}
