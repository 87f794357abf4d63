namespace EVMETOR.ESHOP5.Domain.GARRITIX.Contract
{
    /// <summary>
    /// 调拨入库参数: the delivery switches a transfer-in sheet shares with DO, and its own.
    /// </summary>
    public interface IDISetting
    {
        /// <summary>冷链商品管理 (cold_chain_func)</summary>
        bool ColdChainFunc();

        /// <summary>需具备开户机构权限 (need_good_open_branch)</summary>
        bool NeedGoodOpenBranch();

        /// <summary>调入自动取价 (di_auto_price)</summary>
        bool DiAutoPrice();

        /// <summary>调入允许差异 (di_difference)</summary>
        bool DiDifference();
    }
}
