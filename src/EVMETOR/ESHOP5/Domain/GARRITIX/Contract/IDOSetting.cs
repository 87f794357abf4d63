namespace EVMETOR.ESHOP5.Domain.GARRITIX.Contract
{
    /// <summary>
    /// 直调/配送参数: the system settings the delivery sheets (DO and the sheets built on it) read.
    /// Each switch is on when its t_sys_system value is "1"; a missing setting reads as off.
    /// </summary>
    public interface IDOSetting
    {
        /// <summary>允许跨地区直调 (trans_appr_area)</summary>
        bool TransApprArea();

        /// <summary>允许跨商品部直调 (trans_appr_hq)</summary>
        bool TransApprHQ();

        /// <summary>直配调拨实时出入库: 0 the sheets make the stock moves, 1 real time (garritix_in_out)</summary>
        bool GarritixInOut();

        /// <summary>允许快速入库 (garritix_fast_in)</summary>
        bool GarritixFastIn();

        /// <summary>出库价格为0时: "0" no limit, "1" warn only, "2" refuse (no_price_warning, default "0")</summary>
        string NoPriceWarning();

        /// <summary>直调自动计算价格 (do_auto_calc_price)</summary>
        bool AutoCalcPrice();

        /// <summary>出库忽略批次先进先出 (do_ignore_item_batch)</summary>
        bool IgnoreItemBatch();

        /// <summary>代要货单据只允许一单 (dy_sheet_one)</summary>
        bool DySheetOne();

        /// <summary>代要货提前备货提示 (do_alert_dy)</summary>
        bool DoAlertDy();

        /// <summary>区域允许代要货调入调出 (area_garritix_in_out)</summary>
        bool AreaGarritixInOut();

        /// <summary>需具备开户机构权限才可以发货 (need_good_open_branch)</summary>
        bool NeedGoodOpenBranch();

        /// <summary>要货单只能执行一次 (ap_sheet_once)</summary>
        bool ApSheetOnce();

        /// <summary>直调单价参照入库方式 (do_refer_price)</summary>
        bool DOReferPrice();

        /// <summary>未发货显示样式, stored value as is (do_show_not_print_style, default "0")</summary>
        string ShowNotPrintStyle();

        /// <summary>调出库存为0提示, "1" prompts (do_prompt_pre_stock_zero, default "0")</summary>
        string PromptPreStockZero();

        /// <summary>直调价格比较方式 (do_price_compare, default "0")</summary>
        string DoPriceCompare();

        /// <summary>冷链商品管理 (cold_chain_func)</summary>
        bool ColdChainFunc();

        /// <summary>允许连锁门店之间调拨 (transfer_in_chain_stores)</summary>
        bool TransferInChainStores();

        /// <summary>加盟店直调只能由总部开单 (do_only_head)</summary>
        bool DOOnlyHead();

        /// <summary>直调启用复核 (do_check)</summary>
        bool DoCheck();

        /// <summary>只显示本区域机构 (only_show_area_branch)</summary>
        bool OnlyShowAreaBranch();

        /// <summary>试吃/试用按单据转换 (try_change_by_sheet)</summary>
        bool TryChangeBySheet();
    }
}
