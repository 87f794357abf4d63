/*
 * Reads branch areas and document types from the repository and turns them into DTOs for lookup
 * lists. QueryBranchAreaParents returns one level of the area tree: the children of pid, a single
 * area when isArea and areaNo are given, or the root rows whose parent is null or empty.
 * QueryTransTypeById and QueryTransTypes both check t_sys_sheet_no against a fixed allow-list of
 * sheet ids. The paged version widens that list from the TradeVersions system setting, adds a text
 * search, and appends one extra entry after paging.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {

        public List<BranchAreaDTO> QueryBranchAreaParents(bool isArea, string areaNo, Dictionary<string, object> queryParams, string pid, string currentOperId)
        {
            var predicate = new List<System.Linq.Expressions.Expression<Func<t_bd_item_cls, bool>>>();
            string p = queryParams.ContainsKey("tradeType") ? ((dynamic)queryParams["tradeType"]).ToObject<string>() : "";
            string tp = queryParams.ContainsKey("filterType") ? ((dynamic)queryParams["filterType"]).ToObject<string>() : "";
            var q = Repository.t_bd_branch_area.AsQueryable();
            string[] arr = null;
            if (!string.IsNullOrEmpty(p))
            {
                arr = p.Split('|');
            }
            // pid is trimmed before the test, so a blank pid selects roots or areaNo, and a null
            // pid throws.
            if (string.IsNullOrEmpty(pid.Trim()))
            {
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                    q = q.Where(e => e.branch_clsno.Equals(areaNo.Trim()));
                else
                {
                    // Null parents are mapped to "" so rows with either a null or an empty parent
                    // count as roots.
                    q = q.Where(e => (e.branch_cls_parent == null ? "" : e.branch_cls_parent) == "");
                }
            }
            else
            {
                q = q.Where(e => e.branch_cls_parent == pid);
            }
            q = q.OrderBy(c => c.branch_cls_parent);
            // Display names take the form "[code]name": code "01 " with name "North" gives
            // "[01]North", while id keeps the untrimmed code.
            var qry = q.Select(c => new BranchAreaDTO
            {
                id = c.branch_clsno,
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent
            });
            return qry.ToList();
        }

        /// <summary>
        /// 根据单据编号获得类型
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<TransTypeDTO> QueryTransTypeById(string id)
        {
            // A null id throws at Trim, and an empty or blank id returns null rather than an empty
            // list.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;
            var lst = new List<string>() { "PI", "RO", "GI", "GO", "SO", "RI", "CS", "DI", "LP", "PT", "IO", "OO", "DO", "PD", "MB", "MI", "MK", "ME", "RE", "MC" };

            // Both conditions must hold: the sheet_id contains the trimmed id and is on the list,
            // so "O" matches RO, GO, SO, IO, OO and DO.
            var q = Repository.t_sys_sheet_no.Where(o => o.sheet_id.Contains(id.Trim()) && lst.Contains(o.sheet_id)).OrderBy(o => o.sheet_id);
            var q1 = q.Select(o => new TransTypeDTO() { id = o.sheet_id, name = o.sheet_name.Trim() });
            return q1.ToList();
        }

        /// <summary>
        /// 查询单据类型
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<TransTypeDTO> QueryTransTypes(string query, int? pageIndex, int? pageSize, out int total)
        {
            var predicate = new List<System.Linq.Expressions.Expression<Func<t_sys_sheet_no, bool>>>();
            var lst = new List<string>() { "PI", "RO", "GI", "GO", "SO", "RI", "CS", "DI", "LP", "PT", "IO", "OO", "DO", "PD", "TG", "JO", "MB", "MI", "MK", "ME", "RE", "MC", "DC" };

            // When TradeVersions is "B", TO, TC and TI are allowed as well; any other value keeps
            // the base list.
            string tradeType = _sysSet.GetSystemValByVarId("TradeVersions", "0", true);
            if ("B".Equals(tradeType))
            {
                lst.Add("TO");
                lst.Add("TC");
                lst.Add("TI");
            }
            predicate.Add(e => lst.Contains(e.sheet_id));
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // A row matches when either its code or its name contains the search text.
                predicate.Add(e => e.sheet_id.Contains(query.Trim()) || e.sheet_name.Contains(query.Trim()));
            }
            var q = Repository.Query(predicate, e => e.sheet_id, true, pageIndex, pageSize, out total);
            var q1 = q.Select(e => new TransTypeDTO() { id = e.sheet_id, name = e.sheet_name.Trim() });

            var data = q1.ToList();
            // One sheet name is relabelled only in the returned DTOs; the stored row is unchanged.
            data.ForEach(P => { if (!string.IsNullOrEmpty(P.name) && P.name.Equals("直调收货单")) { P.name = "直调入库单"; } });
            var vm1 = new TransTypeDTO();
            vm1.id = "OO_2";
            vm1.name = "领用单";
            // OO_2 is added after paging, so each page holds one item more than the page size, and
            // total does not count it.
            data.Add(vm1);
            return data;
        }
    }
}
