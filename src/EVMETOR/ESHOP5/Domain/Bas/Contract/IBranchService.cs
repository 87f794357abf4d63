using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Bas.Contract
{
    /// <summary>
    /// Branches (t_bd_branch_info) and their stock.
    /// </summary>
    public interface IBranchService
    {
        /// <summary>
        /// The branch with this number, or null.
        /// </summary>
        t_bd_branch_info GetBranchInfo(string branchNo);

        /// <summary>
        /// The branch's supplier-visibility flag (isSupVisible, "1" when the branch may see
        /// supplier data); "" for an unknown branch.
        /// </summary>
        string GetIsSupVisible(string branchNo);

        /// <summary>
        /// Whether the branch serves only its own members (isviponly "1").
        /// </summary>
        bool IsVipOnly(string branchNo);

        /// <summary>
        /// Whether the branch's area has member card types of its own (t_rm_vip_type rows bound
        /// to the first two characters of the branch's class).
        /// </summary>
        bool IsExistsAreaVipType(string branchNo);

        /// <summary>
        /// The stock of the item at the branch (or warehouse) number; null when it has no stock row.
        /// </summary>
        decimal? GetBranchStock(string itemNo, string branchNo);

        /// <summary>
        /// Whether the branch exists and is not closed (IsClose "1").
        /// </summary>
        bool IsExisits(string branchNo);

        /// <summary>
        /// Whether the branch is a distribution centre (trade_type "2").
        /// </summary>
        bool IsExisitsCenter(string branchNo);
    }
}
