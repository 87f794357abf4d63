namespace EVMETOR.ESHOP5.Domain.Pur.Contract
{
    /// <summary>
    /// 采购参数: the system settings the purchase sheets (and the sheets that share their rules)
    /// read. Switches are on when their value is "1"; a missing setting reads as off, a missing
    /// number as 0.
    /// </summary>
    public interface IPOSetting
    {
        /// <summary>自动计算价格/金额 (po_auto_calc_price)</summary>
        bool AutoCalcPrice();

        /// <summary>连锁配货单出入库由总部控制 (branch_in_out_by_center)</summary>
        bool BranchInOutByCenter();

        /// <summary>启用冷链验收时单据初始审核状态为0 (cold_chain_approval)</summary>
        bool ColdChainApproval();

        /// <summary>启用冷链功能 (cold_chain_func)</summary>
        bool ColdChainFunc();

        /// <summary>忽略批次 (po_ignore_item_batch)</summary>
        bool IgnoreItemBatch();

        /// <summary>一张订单只允许收货一次 (in_only_one)</summary>
        bool InOnlyOne();

        /// <summary>采购必须订货 (must_order)</summary>
        bool MustOrder();

        /// <summary>超量不收 (over_not_in)</summary>
        bool OverNotIn();

        /// <summary>采购订单有效期天数 (po_valid_day, default 0)</summary>
        int POValidDay();

        /// <summary>允许的付款工作日 (pay_valid_day, default 0)</summary>
        int PayValidDay();

        /// <summary>采购数量超过订单数量不允许采购 (pi_qty_limit_by_order)</summary>
        bool PiQtyLimitByOrder();

        /// <summary>采购更新进价 (pi_update_in_price)</summary>
        bool PiUpdateInPrice();

        /// <summary>采购修改同时修改商品主供应商 (pi_update_supply)</summary>
        bool PiUpdateSupply();

        /// <summary>允许采购价格为0 (pi_zero)</summary>
        bool PiZero();

        /// <summary>门店出入单据小票打印留白, stored value as is (pos_print_left_pad, default "0")</summary>
        string PosPrintLeftPad();

        /// <summary>进价大于成本价提示 (prompt_in_price_larger_cost)</summary>
        bool PromptInPriceLargerCost();

        /// <summary>入库价大于信息录入价提示 (prompt_in_price_larger_info_in)</summary>
        bool PromptInPriceLargerInfoIn();

        /// <summary>审核后付款提示 (prompt_pay_after_approve)</summary>
        bool PromptPayAfterApprove();

        /// <summary>退货价低于成本价提示 (prompt_return_price_lower_cost)</summary>
        bool PromptReturnPriceLowerCost();

        /// <summary>根据退货依据的单据退货 (return_by_sheet)</summary>
        bool ReturnBySheet();

        /// <summary>依据的原单据只能被一张退货单退一次 (return_by_sheet_only_one)</summary>
        bool ReturnBySheetOnlyOne();

        /// <summary>采用主供应商 (use_main_supply)</summary>
        bool UseMainSupply();

        /// <summary>总部采用主供应商 (use_main_supply_head)</summary>
        bool UseMainSupplyHead();

        /// <summary>分店采用主供应商 (use_main_supply_branch)</summary>
        bool UseMainSupplyBranch();

        /// <summary>生鲜电子秤条码前缀 (pos_plu_freshno, default "22")</summary>
        string PosPluFreshNo();
    }
}
