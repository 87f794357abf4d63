using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// An operator's rights: the super flag, price rights, item data rights, stock rights, the
    /// branches they may work with and the menus they may open. The administrator (1001) and the
    /// operators with sup_grant_flag "1" are super operators and hold every right.
    /// </summary>
    public interface IOperGrantService
    {
        /// <summary>超级权限: the operator is 1001 or has sup_grant_flag "1".</summary>
        bool SuperGrant_flag(string operId);

        /// <summary>Same as SuperGrant_flag.</summary>
        bool SupGrantFlag(string operId);

        /// <summary>
        /// The price rights of the operator; [None] when they hold none.
        /// </summary>
        List<PriceGrantType> GetPriceRights(string operId);

        /// <summary>
        /// The item data rights of the operator: one All right for a super operator, otherwise one
        /// right per granted kind (class, brand) with its codes; empty when nothing is granted.
        /// </summary>
        List<DataRight> GetDataRights(string operId);

        /// <summary>查看本店库存数量权限 (stock_flag "1").</summary>
        bool HasStockRight(string operId);

        /// <summary>查看他店库存数量权限 (other_stock_flag "1").</summary>
        bool HasOtherStockRight(string operId);

        /// <summary>Whether the operator has branches granted one by one (t_sys_oper_branch_data_grant).</summary>
        bool BranchDataGrantFlag(string operId);

        /// <summary>The branch numbers granted one by one to the operator.</summary>
        List<string> GetGrantBranchList(string operId);

        /// <summary>The branches the operator may query, without the separation by type.</summary>
        GrantBranch GetGrantBranch(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo);

        /// <summary>
        /// The branches the operator may query. type "0" (at the head office, for a limited area
        /// operator) keeps the branches headed by 0000 that are not chain stores; type "1" leaves
        /// out the chain stores and their branches; "-1" adds no such filter.
        /// </summary>
        GrantBranch GetGrantBranch1(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo, string type = "-1");

        /// <summary>The branches the operator may make sheets for.</summary>
        GrantBranch GetGrantBranchForSheet(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo);

        /// <summary>The warehouses (sub-branches) of the given branches.</summary>
        GrantBranch GetBranchWarehouse(List<string> branchNos);

        /// <summary>The menus the operator may open under this trade type.</summary>
        List<OperationRights> GetOperationRights(string operId, string tradeType);

        /// <summary>The menus among menuIds that the operator may open under this trade type.</summary>
        List<OperationRights> GetOperationRights(List<string> menuIds, string operId, string tradeType);

        /// <summary>
        /// Whether the operator may open the menu under this trade type: null when they may,
        /// else the message that refuses it.
        /// </summary>
        string GetOperationRight(string menuId, string operId, string tradeType);

        /// <summary>The operator's own menu list (t_sys_menu_personal), limited to the menus they may open.</summary>
        List<OperationRights> GetCustomizeRights(string operId, string tradeType);
    }
}
