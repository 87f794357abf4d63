namespace EVMETOR.ESHOP5.Domain.GARRITIX.Contract
{
    /// <summary>
    /// 代要货参数: the settings of the order-for-branch sheets (DY and the sheets built on it).
    /// Switches are on when their value is "1"; a missing setting reads as off, a missing number as 0.
    /// </summary>
    public interface IDYSetting
    {
        /// <summary>允许门店向配送中心订总部商品 (allow_branch_delivery_header_s_buying)</summary>
        bool AllowBranchDeliveryHeaderSBuying();

        /// <summary>允许门店订总部商品 (allow_branch_header_s_buying)</summary>
        bool AllowBranchHeaderSBuying();

        /// <summary>The credit line of a branch that buys on account: credit_amt of the trading-partner row
        /// that carries the branch number; null when there is none.</summary>
        decimal? BranchCreditAmt(string branchNo);

        /// <summary>允许修改单价 (dy_change_sheet_price)</summary>
        bool ChangeSheetPrice();

        /// <summary>显示当前库存 (cur_stock_display)</summary>
        bool CurStockDisplay();

        /// <summary>显示目标库存 (target_stock_display)</summary>
        bool TargetStockDisplay();

        /// <summary>加盟店代要货只能由总部开单 (dy_only_head)</summary>
        bool DYOnlyHead();

        /// <summary>代要货有效天数 (dy_valid_day, default 0)</summary>
        int DYValidDay();

        /// <summary>按代要货数量控制 (dy_qty)</summary>
        bool DYqty();

        /// <summary>需具备开户机构权限才可以发货 (need_good_open_branch)</summary>
        bool NeedGoodOpenBranch();

        /// <summary>只显示本区域机构 (only_show_area_branch)</summary>
        bool OnlyShowAreaBranch();

        /// <summary>代要货查询天数, 0 for no limit (dy_query_day_range, default 0)</summary>
        int QueryDayRange();
    }
}
