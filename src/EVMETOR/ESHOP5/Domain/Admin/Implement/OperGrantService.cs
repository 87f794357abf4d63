/*
 * Answers what an operator may do: super status, price and item data rights, stock rights, visible
 * branches and granted menus. The price, data and stock checks first ask SuperGrant_flag and give
 * full rights to a super operator. Otherwise they read t_sys_operator flags or the grant tables,
 * each query in its own repository. Every menu answer goes through LoadGrantedMenus and is mapped
 * to OperationRights. The branch answers build one IQueryable of t_bd_branch_info, narrow it by
 * the first matching rule and load it once.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// The rights of an operator, read from t_sys_operator, t_sys_oper_data_grant,
    /// t_sys_oper_branch_data_grant, t_bd_branch_info and the menu grants of the operator's roles.
    /// </summary>
    public class OperGrantService : IOperGrantService
    {
        /// <summary>
        /// The price rights in the order of their flags in t_sys_operator.price_grant: one
        /// character per right, "1" when it is granted.
        /// </summary>
        private static readonly PriceGrantType[] PriceGrantFlags =
        {
            PriceGrantType.Purchase, PriceGrantType.Sale, PriceGrantType.VipPrice,
            PriceGrantType.wholesalePrice, PriceGrantType.SchemePrice
        };

        /// <summary>
        /// Branch number of the head office; the branch rules below compare login and header
        /// branches against it.
        /// </summary>
        private const string HeadOffice = BranchConsts.ProductCenterNo;

        public bool SuperGrant_flag(string operId)
        {
            // The administrator is super even without a t_sys_operator row; an unknown operator is
            // not.
            if (IsAdmin(operId))
                return true;
            t_sys_operator oper = FindOperator(operId);
            return oper != null && Flag(oper.sup_grant_flag);
        }

        public bool SupGrantFlag(string operId)
        {
            return SuperGrant_flag(operId);
        }

        public List<PriceGrantType> GetPriceRights(string operId)
        {
            var rights = new List<PriceGrantType>();
            if (SuperGrant_flag(operId))
            {
                rights.Add(PriceGrantType.All);
                rights.AddRange(PriceGrantFlags);
                return rights;
            }
            t_sys_operator oper = FindOperator(operId);
            string flags = oper == null ? string.Empty : (oper.price_grant ?? string.Empty).Trim();
            // Character i of price_grant grants PriceGrantFlags[i]. Extra characters are ignored,
            // and a shorter string grants only the rights it covers, so "10100" gives Purchase and
            // VipPrice.
            for (int i = 0; i < PriceGrantFlags.Length && i < flags.Length; i++)
            {
                if (flags[i] == '1')
                    rights.Add(PriceGrantFlags[i]);
            }
            // With all five flags set, All is put at the front, as in the super result. With none
            // set, the list holds the single entry None, so it is never empty.
            if (rights.Count == PriceGrantFlags.Length)
                rights.Insert(0, PriceGrantType.All);
            if (rights.Count == 0)
                rights.Add(PriceGrantType.None);
            return rights;
        }

        public List<DataRight> GetDataRights(string operId)
        {
            var rights = new List<DataRight>();
            if (SuperGrant_flag(operId))
            {
                rights.Add(new DataRight { dataRightType = DataRightType.All });
                return rights;
            }
            string id = (operId ?? string.Empty).Trim();
            List<t_sys_oper_data_grant> grants;
            using (var repository = new EvmetorRepository())
            {
                // Only rows with data_grant "1" count, and the id is trimmed before the query.
                grants = repository.t_sys_oper_data_grant
                    .Where(g => g.oper_id == id && g.data_grant == "1")
                    .ToList();
            }
            // data_type "0" grants item classes, "1" grants brands.
            AddDataRight(rights, DataRightType.Class, grants.Where(g => Trim(g.data_type) == "0"));
            AddDataRight(rights, DataRightType.Brand, grants.Where(g => Trim(g.data_type) == "1"));
            // A category with no usable codes adds no entry, so a non-super operator without
            // grants gets an empty list rather than None.
            return rights;
        }

        public bool HasStockRight(string operId)
        {
            if (SuperGrant_flag(operId))
                return true;
            t_sys_operator oper = FindOperator(operId);
            return oper != null && Flag(oper.stock_flag);
        }

        public bool HasOtherStockRight(string operId)
        {
            if (SuperGrant_flag(operId))
                return true;
            t_sys_operator oper = FindOperator(operId);
            return oper != null && Flag(oper.other_stock_flag);
        }

        public bool BranchDataGrantFlag(string operId)
        {
            // True when any branch grant row exists for the id exactly as given; the id is not
            // trimmed here.
            using (var repository = new EvmetorRepository())
            {
                return repository.t_sys_oper_branch_data_grant.Any(g => g.oper_id == operId);
            }
        }

        public List<string> GetGrantBranchList(string operId)
        {
            using (var repository = new EvmetorRepository())
            {
                // Trimming and Distinct run in memory after ToList, so "0001 " and "0001" collapse
                // into one entry.
                return repository.t_sys_oper_branch_data_grant
                    .Where(g => g.oper_id == operId)
                    .Select(g => g.branch_no)
                    .ToList()
                    .Select(Trim)
                    .Distinct()
                    .ToList();
            }
        }

        public GrantBranch GetGrantBranch(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            // Passes the default type "-1", which turns off the separation filters.
            return GetGrantBranch1(operId, loginBranchNo, isAreaOper, branchAreaNo);
        }

        public GrantBranch GetGrantBranch1(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo, string type = "-1")
        {
            // The rules are tried in order, and the first that applies narrows the query:
            // administrator, granted branch list, area operator, login away from the head office,
            // then head office with type "1". A head office login that fits none of them sees
            // every open branch that is not wholesale.
            var grantBranch = new GrantBranch();
            bool masterFlag = SuperGrant_flag(operId);
            // Any type other than "-1" or null asks for separation, but only "0" and "1" have a
            // filter.
            bool separate = type != "-1" && type != null;
            using (var repository = new EvmetorRepository())
            {
                // Wholesale branches (trade types 5 and 6) are never listed.
                string[] wholesaleTypes = { "5", "6" };
                IQueryable<t_bd_branch_info> branches = repository.t_bd_branch_info.Where(t => !wholesaleTypes.Contains(t.trade_type));
                if (IsAdmin(operId))
                {
                    // The administrator keeps only the wholesale and closed filters, and
                    // IsAllBranch is set as well.
                    grantBranch.IsAllBranch = true;
                }
                else if (new SysSettingService().GetSystemValByVarId("branch_data_grant", "0", true) == "1" && BranchDataGrantFlag(operId))
                {
                    // Branches granted one by one are all the operator sees.
                    IQueryable<string> granted = repository.t_sys_oper_branch_data_grant.Where(g => g.oper_id == operId).Select(g => g.branch_no);
                    // The grant list applies only when the branch_data_grant setting, read through
                    // the cache with default "0", is "1" and the operator has grant rows. The
                    // subquery keeps this to a single database query.
                    branches = branches.Where(e => granted.Contains(e.branch_no));
                }
                else if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo))
                {
                    if (loginBranchNo == HeadOffice)
                    {
                        // An area login at the head office sees the branches of its area.
                        string area = branchAreaNo.Trim();
                        branches = branches.Where(t => t.branch_clsno.StartsWith(area));
                        // Separation applies only to non-super operators. Type "0" keeps branches
                        // headed by the head office that are not chain stores; type "1" drops
                        // branches whose header is a chain store.
                        if (!masterFlag && separate)
                        {
                            List<string> chainStores = repository.t_bd_branch_info.Where(e => e.trade_type == BranchTradeType.SupplierBranch)
                                .Select(e => e.branch_no).ToList();
                            if (type == "0")
                                branches = branches.Where(t => t.branch_header == HeadOffice && t.trade_type != BranchTradeType.SupplierBranch);
                            else if (type == "1")
                                branches = branches.Where(t => !chainStores.Contains(t.branch_header));
                        }
                    }
                    else
                    {
                        // An area operator who logs in away from the head office sees only the
                        // login branch.
                        branches = branches.Where(t => t.branch_no == loginBranchNo);
                    }
                }
                else if (loginBranchNo != HeadOffice)
                {
                    // A chain store sees itself and the stores it heads; any other branch only itself.
                    t_bd_branch_info login = repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no == loginBranchNo);
                    // trade_type is trimmed before the comparison. A login number missing from
                    // t_bd_branch_info falls to the single-branch filter, which then yields an
                    // empty list.
                    if (login != null && Trim(login.trade_type) == BranchTradeType.SupplierBranch)
                        branches = branches.Where(t => (t.branch_header != HeadOffice && t.branch_header == loginBranchNo) || t.branch_no == loginBranchNo);
                    else
                        branches = branches.Where(t => t.branch_no == loginBranchNo);
                }
                else if (type == "1" && !masterFlag)
                {
                    // The head office separates the chain stores from its own branches.
                    branches = branches.Where(t => t.branch_header == HeadOffice && t.trade_type != BranchTradeType.SupplierBranch);
                }
                // Closed branches are left out.
                branches = branches.Where(a => a.IsClose == "0" || a.IsClose == null);
                // The query runs here, once, inside the using block and with every filter applied.
                grantBranch.GrantBranchList = branches.ToList();
            }
            return grantBranch;
        }

        public GrantBranch GetGrantBranchForSheet(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            var grantBranch = new GrantBranch();
            using (var repository = new EvmetorRepository())
            {
                // The purchase center (trade type 5) takes no sheets.
                string[] excluded = { "5" };
                IQueryable<t_bd_branch_info> branches = repository.t_bd_branch_info.Where(t => !excluded.Contains(t.trade_type));
                // Follows the same pattern as GetGrantBranch1 with fewer rules. Only trade type 5
                // is excluded, closed branches stay and no branch grant list is used. An area
                // operator away from the head office falls to the login branch.
                if (IsAdmin(operId))
                {
                    grantBranch.IsAllBranch = true;
                }
                else if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo) && loginBranchNo == HeadOffice)
                {
                    string area = branchAreaNo.Trim();
                    branches = branches.Where(t => t.branch_clsno.StartsWith(area));
                }
                else
                {
                    branches = branches.Where(t => t.branch_no == loginBranchNo);
                }
                grantBranch.GrantBranchList = branches.ToList();
            }
            return grantBranch;
        }

        public GrantBranch GetBranchWarehouse(List<string> branchNos)
        {
            var grantBranch = new GrantBranch();
            // Blank entries are dropped, and numbers are trimmed and de-duplicated. With no usable
            // number, an empty GrantBranch is returned without a query.
            List<string> numbers = (branchNos ?? new List<string>())
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Select(n => n.Trim())
                .Distinct()
                .ToList();
            if (numbers.Count == 0)
                return grantBranch;
            // For branch "0001", rows such as "000101" are returned, but "0001" itself is not,
            // since the given numbers are excluded.
            using (var repository = new EvmetorRepository())
            {
                // A warehouse is numbered under its branch: its first four characters are the branch number.
                grantBranch.GrantBranchList = repository.t_bd_branch_info
                    .Where(b => b.branch_no.Length > 4 && numbers.Contains(b.branch_no.Substring(0, 4)) && !numbers.Contains(b.branch_no))
                    .ToList();
            }
            return grantBranch;
        }

        public List<OperationRights> GetOperationRights(string operId, string tradeType)
        {
            return LoadGrantedMenus(operId, tradeType).Select(ToRights).ToList();
        }

        public List<OperationRights> GetOperationRights(List<string> menuIds, string operId, string tradeType)
        {
            // Requested ids are trimmed and compared with trimmed menu_ids. Nulls and ids that are
            // not granted are left out without notice.
            var wanted = new HashSet<string>((menuIds ?? new List<string>()).Where(m => m != null).Select(m => m.Trim()));
            return LoadGrantedMenus(operId, tradeType)
                .Where(m => wanted.Contains(Trim(m.menu_id)))
                .Select(ToRights)
                .ToList();
        }

        public string GetOperationRight(string menuId, string operId, string tradeType)
        {
            string wanted = Trim(menuId);
            // Returns null when the operator holds the menu and a message naming the operator and
            // menu otherwise, so callers test for null.
            return LoadGrantedMenus(operId, tradeType).Any(m => Trim(m.menu_id) == wanted)
                ? null
                : string.Format("操作员【{0}】没有菜单【{1}】的操作权限！", operId, wanted);
        }

        public List<OperationRights> GetCustomizeRights(string operId, string tradeType)
        {
            // Granted menus are keyed by trimmed menu_id; if an id appears twice, the first menu
            // is kept.
            Dictionary<string, t_sys_menu> granted = LoadGrantedMenus(operId, tradeType)
                .GroupBy(m => Trim(m.menu_id))
                .ToDictionary(g => g.Key, g => g.First());
            List<t_sys_menu_personal> personal;
            using (var repository = new EvmetorRepository())
            {
                personal = repository.t_sys_menu_personal.Where(p => p.oper_id == operId).ToList();
            }
            // The operator's personal menus in sort order, kept only if still granted and listed
            // once. Personal "M2", "M1", "M2" with only M1 granted gives just M1.
            return personal
                .OrderBy(p => p.sort)
                .Select(p => Trim(p.menu_id))
                .Where(granted.ContainsKey)
                .Distinct()
                .Select(id => ToRights(granted[id]))
                .ToList();
        }

        /// <summary>
        /// The menus granted to the operator's roles (grant0 = 1); the administrator has them
        /// all. A trade type keeps the menus whose branch_flag has "1" at that position.
        /// </summary>
        private static List<t_sys_menu> LoadGrantedMenus(string operId, string tradeType)
        {
            // The administrator gets every row of t_sys_menu. For any other operator the id goes
            // in as a parameter, and the role subqueries pick the menus whose grant0 is "1".
            string sql = "SELECT * FROM t_sys_menu";
            var parameters = new List<SqlParameter>();
            if (!IsAdmin(operId))
            {
                sql += " WHERE menu_id IN (SELECT menu_id FROM t_sys_role_grant WHERE grant0 = '1'"
                     + " AND role_id IN (SELECT role_id FROM t_sys_oper_roles WHERE oper_id = @oper_id))";
                parameters.Add(new SqlParameter("@oper_id", operId ?? string.Empty));
            }
            List<t_sys_menu> menus;
            using (var repository = new EvmetorRepository())
            {
                menus = repository.Database.SqlQuery<t_sys_menu>(sql, parameters.ToArray()).ToList();
            }
            int position;
            // A trade type that is blank, not a number or negative keeps all menus. For "2", a
            // menu stays only if branch_flag[2] is '1': "1010" admits it, and a flag shorter than
            // three characters does not.
            if (!string.IsNullOrWhiteSpace(tradeType) && int.TryParse(tradeType.Trim(), out position) && position >= 0)
                menus = menus.Where(m => m.branch_flag != null && m.branch_flag.Length > position && m.branch_flag[position] == '1').ToList();
            // Sorted in memory by menu_order and then menu_id, which gives every menu answer the
            // same order.
            return menus.OrderBy(m => m.menu_order).ThenBy(m => m.menu_id).ToList();
        }

        private static OperationRights ToRights(t_sys_menu menu)
        {
            return new OperationRights
            {
                menuId = Trim(menu.menu_id),
                menuName = menu.menu_name,
                menuCode = menu.menu_code,
                menuType = menu.menu_type,
                openType = menu.open_type,
                openParameter = menu.open_parameter
            };
        }

        private static void AddDataRight(List<DataRight> rights, DataRightType type, IEnumerable<t_sys_oper_data_grant> grants)
        {
            // Codes are trimmed, blanks dropped and duplicates removed, keeping grant table order.
            List<string> codes = grants.Select(g => Trim(g.data_no)).Where(c => c.Length > 0).Distinct().ToList();
            if (codes.Count > 0)
                rights.Add(new DataRight { dataRightType = type, typeList = codes });
        }

        private static t_sys_operator FindOperator(string operId)
        {
            // A blank id finds nothing without a query; any other id is looked up after trimming.
            if (string.IsNullOrWhiteSpace(operId))
                return null;
            string id = operId.Trim();
            using (var repository = new EvmetorRepository())
            {
                return repository.t_sys_operator.FirstOrDefault(o => o.oper_id == id);
            }
        }

        private static bool IsAdmin(string operId)
        {
            // Surrounding spaces are ignored, so " 1001 " counts as the administrator.
            return operId != null && operId.Trim() == OperConsts.ADMIN_ID;
        }

        private static bool Flag(string value)
        {
            // Only "1" after trimming counts as set; null, "", "0" and every other value do not.
            return Trim(value) == "1";
        }

        private static string Trim(string value)
        {
            return value == null ? string.Empty : value.Trim();
        }
    }
}
