/*
 * Reads province and branch records from the repository, filters them through deferred LINQ
 * queries and projects the matches into DTOs. Provinces can be searched by text and paged, with
 * the total counted before paging. Branches are narrowed by area prefix, by the login branch
 * number and trade type, or by operator, and the query runs once at ToList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共处理服务
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 省份查询
        /// </summary>
        public List<ProvinceDTO> QueryProvince(string loginBranchNo, string currentBranchTradeType, bool isAreaLogin,
           string currentAreaNo, string currentOperId, string query, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            var where = Repository.t_bd_province_info.Where(b => true);
            // query must not be null, since Trim is called on it. A blank or whitespace-only query
            // leaves every province in the result.
            if (!string.IsNullOrEmpty(query.Trim())
                    && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                where =
                    where.Where(
                        e =>
                            e.province_no.Contains(query.Trim())
                                || e.province_name.Contains(query.Trim()));
            }
            var list = where.Select(t => new ProvinceDTO
            {
                province_no = t.province_no,
                province_name = t.province_name
            });

            // Counted after filtering but before paging, so total reports all matches, not just
            // the current page.
            total = list.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based: with pageSize 20 and pageIndex 3, 40 rows are skipped and
                // rows 41–60 are returned, ordered by province number. Without both values the
                // whole list is returned unordered.
                list =
                    list.OrderBy(i => i.province_no)
                        .Skip((int)pageSize * ((int)pageIndex - 1))
                        .Take((int)pageSize);
            }
            return list.ToList();
        }
        
        /// <summary>
        /// 查询下级网点
        /// </summary>
        public List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea,
            string areaNo, string currentOperId)
        {
            EvmetorRepository re = new EvmetorRepository();
            var list =
                re.t_bd_branch_info.Where(b => b.IsClose != "1" && b.trade_type != "5");

            // When isArea is set and areaNo is not blank, area filtering is used instead of the
            // login-branch rules in the else branch.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Prefix match on the class number: areaNo "01" keeps a branch whose branch_clsno
                // is "0103".
                list =
                    list.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                var branchNoList = re.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        // Keeps trade type "8" branches whose first four branch number characters
                        // equal the login branch number, or whose header is that branch.
                        list =
                            list.Where(
                                e =>
                                    (e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                                        || e.branch_header == loginBranchNo.Trim()) && e.trade_type == "8");
                    }
                    else
                    {
                        list =
                            list.Where(
                                e =>
                                   e.branch_no.Substring(0, 4) == loginBranchNo.Trim()
                                        && e.trade_type != "5" && e.trade_type != "8");
                    }
                }
                else
                {
                    // When the operator id is "1001", no further filter is added, so every branch
                    // that is not closed and not trade type "5" remains.
                    if (currentOperId != "1001")
                    {
                        // Loaded into memory first, so the outer query can test each branch's
                        // first four branch number characters against this list.
                        var chainStoreBranches =
                         re.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        list =
                            list.Where(
                                e =>
                                    e.branch_header == "0000" && e.trade_type != "5" && !chainStoreBranches.Contains(e.branch_no.Substring(0,4)));
                    }
                }
            }
            
            var listResult = list.Select(t => new BranchDTO
            {
                id = t.branch_no,
                name = t.branch_name,
                man = t.branch_man,
                tel = t.branch_tel
            });
            return listResult.ToList();
        }
    }
}
