namespace EVMETOR.ESHOP5.Domain.Wsm.Contract
{
    /// <summary>
    /// 批发参数: the system settings the wholesale sheets read. Switches are on when their value
    /// is "1"; a missing setting reads as off, a missing number as 0.
    /// </summary>
    public interface ISSSetting
    {
        /// <summary>自动计算价格 (ss_auto_calc_price)</summary>
        bool AutoCalcPrice();

        /// <summary>默认业务员为开单人 (buyerdefault)</summary>
        bool Buyerdefault();

        /// <summary>微商城订单转批发单方式, stored value as is (change_wei_xin_sheet, default "0")</summary>
        string ChangeWeiXinSheet();

        /// <summary>忽略批次 (ss_ignore_item_batch)</summary>
        bool IgnoreItemBatch();

        /// <summary>批发使用会员 (iswmusevip)</summary>
        bool Iswmusevip();

        /// <summary>审核后付款 (pay_after_approve)</summary>
        bool PayAfterApprove();

        /// <summary>超出信用额度提示 (promit_less_credit)</summary>
        bool PromitLessCredit();

        /// <summary>出库库存为0提示, stored value as is (ss_prompt_pre_stock_zero, default "0")</summary>
        string PromptPreStockZero();

        /// <summary>售价低于成本价提示 (prompt_price_below_cost)</summary>
        bool PromptPriceBelowCost();

        /// <summary>退货必须依据订单 (ri_by_so)</summary>
        bool RIBySO();

        /// <summary>销售必须依据订单 (so_by_ss)</summary>
        bool SOBySS();

        /// <summary>订单显示预售价 (so_display_presale)</summary>
        bool SODisplayPresale();

        /// <summary>约定送货天数 (ss_valid_day, default 0)</summary>
        int SSValidDay();

        /// <summary>未发货显示样式, stored value as is (ss_show_not_print_style, default "0")</summary>
        string ShowNotPrintStyle();

        /// <summary>客户与会员同步 (supcust_async_vip)</summary>
        bool SupcustAsyncVip();

        /// <summary>会员按区域管理, "1" on (vip_manage_by_area, default "0")</summary>
        string VipManageByArea();
    }
}
