using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// Members of the lookup service that its pieces call: the logged-in operator's rights, the
    /// product edition, the branches of an area, and the list forms of the row converters.
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>The product edition (setting TradeVersions).</summary>
        private string TradeVersions
        {
            get { return _sysSet.GetSystemValByVarId("TradeVersions"); }
        }

        /// <summary>The item data rights of the logged-in operator; empty when nobody is logged in.</summary>
        private List<DataRight> Permissions
        {
            get
            {
                var gvar = GlobalContext.Gvar;
                return gvar == null || string.IsNullOrEmpty(gvar.OperId) ? new List<DataRight>() : _operGrant.GetDataRights(gvar.OperId);
            }
        }

        /// <summary>Whether the logged-in operator may see more than his own branch.</summary>
        private bool IsMutilple
        {
            get
            {
                var gvar = GlobalContext.Gvar;
                if (gvar == null || string.IsNullOrEmpty(gvar.OperId))
                    return false;
                GrantBranch grant = _operGrant.GetGrantBranch(gvar.OperId, gvar.LoginBranchNo, gvar.IsAreaOper, null);
                return grant.IsAllBranch || grant.GrantBranchNoList().Count() > 1;
            }
        }

        /// <summary>
        /// The numbers of the branches of an area (branch_clsno starting with the area number);
        /// the separator marks the area's own entry in the list and is not itself a branch.
        /// </summary>
        private List<string> GetChainStoreBranch(string separator, string areaNo)
        {
            string area = (areaNo ?? string.Empty).Trim();
            return Repository.t_bd_branch_info
                .Where(b => b.branch_clsno.StartsWith(area))
                .Select(b => b.branch_no)
                .ToList()
                .Where(b => b != separator)
                .ToList();
        }

        private List<ItemSupplyDTO> Convert(IEnumerable<t_bd_supcust_info> rows)
        {
            return rows.ToList().Select(s => Convert(Convert(s))).ToList();
        }

        private List<ItemBrandDTO> Convert(IEnumerable<t_bd_item_brand> rows)
        {
            return rows.ToList().Select(b => Convert(b)).ToList();
        }

        private List<ItemClassDTO> Convert(IEnumerable<t_bd_item_cls> rows)
        {
            return rows.ToList().Select(c => Convert(c)).ToList();
        }

        private List<VipTypeDTO> Convert(IEnumerable<t_rm_vip_type> rows)
        {
            return rows.ToList().Select(t => Convert(t)).ToList();
        }

        private List<BranchDTO> Convert(IEnumerable<t_bd_branch_info> rows)
        {
            return rows.ToList().Select(b => Convert(b)).ToList();
        }

        private List<BranchTypeDTO> Convert(IEnumerable<t_bd_branch_type> rows)
        {
            return rows.ToList().Select(b => Convert(b)).ToList();
        }

        private List<TransTypeDTO> Convert(IEnumerable<t_bd_trans_typ> rows)
        {
            return rows.ToList().Select(t => new TransTypeDTO
            {
                id = t.trans_no,
                name = t.trans_name,
                transType = t.trans_no,
                deliverPlace = t.deliver_place
            }).ToList();
        }
    }
}
