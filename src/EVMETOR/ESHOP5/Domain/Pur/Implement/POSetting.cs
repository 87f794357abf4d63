/*
 * Reads the purchase switches and numbers from the system settings, querying the setting service
 * again on every call, so a value changed at run time shows on the next read. Switches go through
 * ShowSysVarId, text values through GetSystemValByVarId with a default, and the two day counts
 * through ReadInt. YXSetting inherits all of this unchanged.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;

namespace EVMETOR.ESHOP5.Domain.Pur.Implement
{
    /// <summary>
    /// 采购参数, read from the system settings on every call.
    /// </summary>
    public class POSetting : IPOSetting
    {
        /// <summary>
        /// Each POSetting, and so each YXSetting, builds its own setting service here; none is
        /// passed in or shared between instances.
        /// </summary>
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public bool AutoCalcPrice() { return _sysSetting.ShowSysVarId("po_auto_calc_price"); }

        public bool BranchInOutByCenter() { return _sysSetting.ShowSysVarId("branch_in_out_by_center"); }

        public bool ColdChainApproval() { return _sysSetting.ShowSysVarId("cold_chain_approval"); }

        public bool ColdChainFunc() { return _sysSetting.ShowSysVarId("cold_chain_func"); }

        public bool IgnoreItemBatch() { return _sysSetting.ShowSysVarId("po_ignore_item_batch"); }

        public bool InOnlyOne() { return _sysSetting.ShowSysVarId("in_only_one"); }

        public bool MustOrder() { return _sysSetting.ShowSysVarId("must_order"); }

        public bool OverNotIn() { return _sysSetting.ShowSysVarId("over_not_in"); }

        public int POValidDay() { return ReadInt("po_valid_day"); }

        public int PayValidDay() { return ReadInt("pay_valid_day"); }

        public bool PiQtyLimitByOrder() { return _sysSetting.ShowSysVarId("pi_qty_limit_by_order"); }

        public bool PiUpdateInPrice() { return _sysSetting.ShowSysVarId("pi_update_in_price"); }

        public bool PiUpdateSupply() { return _sysSetting.ShowSysVarId("pi_update_supply"); }

        public bool PiZero() { return _sysSetting.ShowSysVarId("pi_zero"); }

        /// <summary>
        /// Returned as the stored text, not trimmed or parsed, so the caller must read the number
        /// out of it itself.
        /// </summary>
        public string PosPrintLeftPad() { return _sysSetting.GetSystemValByVarId("pos_print_left_pad", "0"); }

        public bool PromptInPriceLargerCost() { return _sysSetting.ShowSysVarId("prompt_in_price_larger_cost"); }

        public bool PromptInPriceLargerInfoIn() { return _sysSetting.ShowSysVarId("prompt_in_price_larger_info_in"); }

        public bool PromptPayAfterApprove() { return _sysSetting.ShowSysVarId("prompt_pay_after_approve"); }

        public bool PromptReturnPriceLowerCost() { return _sysSetting.ShowSysVarId("prompt_return_price_lower_cost"); }

        public bool ReturnBySheet() { return _sysSetting.ShowSysVarId("return_by_sheet"); }

        public bool ReturnBySheetOnlyOne() { return _sysSetting.ShowSysVarId("return_by_sheet_only_one"); }

        public bool UseMainSupply() { return _sysSetting.ShowSysVarId("use_main_supply"); }

        public bool UseMainSupplyHead() { return _sysSetting.ShowSysVarId("use_main_supply_head"); }

        public bool UseMainSupplyBranch() { return _sysSetting.ShowSysVarId("use_main_supply_branch"); }

        public string PosPluFreshNo() { return _sysSetting.GetSystemValByVarId("pos_plu_freshno", "22"); }

        /// <summary>
        /// Trims and then parses, so a stored " 15 " gives 15 and "-3" gives -3; text that is not a
        /// whole number, such as "7.5" or "abc", falls back to 0, the same value passed as the
        /// default for a missing setting.
        /// </summary>
        private int ReadInt(string varId)
        {
            int value;
            return int.TryParse(_sysSetting.GetSystemValByVarId(varId, "0").Trim(), out value) ? value : 0;
        }
    }
}
