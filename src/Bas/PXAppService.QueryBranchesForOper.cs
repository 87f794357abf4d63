/*
 * Builds a filtered, optionally paged list of open branches as BranchDTO objects. Filters are
 * stacked onto one query over t_bd_branch_info: text and class matching, then either area scoping
 * or login-branch scoping, then trade-type inclusion, exclusion and exact-match filters. The
 * result is left-joined to the same table on apply_branch_no to fill the apply branch name,
 * counted into total, and paged only when both page values are given.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService
    {
	    public System.Collections.Generic.List<EVMETOR.ESHOP5.Application.Core.BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0", string isRptQuery = "0", string queryType = "")
	    {
	        bool isHeader = false;
	        // A chainStoreType of "2" is rewritten to "1", so it takes the "1" case of the area
	        // switch below.
	        if (chainStoreType == "2")
	        {
	            isHeader = true;
	            chainStoreType = "1";
	        }

	        total = 1;
	        var branches = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
	        // Text that is blank after trimming adds no filter; otherwise it is matched as a
	        // substring of the branch number or name.
	        if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
	        {
	            branches = branches.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
	        }
	        if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
	        {
	            branches = branches.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
	        }

	        if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
	        {
	            // Keeps branches whose class number begins with the area code; for example, area
	            // "01" keeps class "0103".
	            branches = branches.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
	            // Loads into memory the numbers of all branches with trade type "1". Branches are
	            // related to these by the first four characters of their own number.
	            List<string> chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
	            switch (chainStoreType)
	            {
	                case "1":
	                    // Keeps branches headed by "0000" that are not type "1" and whose
	                    // four-character prefix is not a type-1 branch.
	                    branches = branches.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
	                    break;
	                case "0":
	                    // Keeps branches headed by "0000" or whose prefix is a type-1 branch.
	                    branches = branches.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
	                    break;
	            }

	        }
	        else if (loginBranchNo.Trim() != "0000")
	        {
	            // A type-1 login sees branches with its own prefix and branches it heads; for
	            // example, login "0101" keeps "010105".
	            if ("1" == loginTradeType)
	            {
	                branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
	            }
	            else if (isRptQuery == "0")
	            {
	                branches = branches.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
	            }
	            else
	            {
	                // Report queries look up the login branch's header and match it against each
	                // branch's header prefix or number prefix.
	                var loginBranchHeaders = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim())
	                    .Select(b => b.branch_header);
	                branches = branches.Where(e => loginBranchHeaders.Contains(e.branch_header.Substring(0, 4)) || loginBranchHeaders.Contains(e.branch_no.Substring(0, 4)));
	            }
	        }

	        if (!string.IsNullOrEmpty(contrainTradeTypes))
	        {
	            // The lists are pipe-separated; for example, "1|3" keeps trade types 1 and 3.
	            var arr = contrainTradeTypes.Split('|').ToList();
	            branches = branches.Where(s => arr.Contains(s.trade_type));
	        }
	        if (!string.IsNullOrEmpty(filterTradeTypes))
	        {
	            var arr = filterTradeTypes.Split('|').ToList();
	            // The inner join on the trimmed branch number keeps only branches that match a row
	            // whose trade type is not in the exclusion list.
	            branches = branches.Join(
	                Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) && !arr.Contains(t.trade_type)),
	                q1 => q1.branch_no.Trim(),
	                r => r.branch_no.Trim(),
	                (q1, r) => q1
	            );
	        }

            if (!string.IsNullOrEmpty(queryType))
            {
                branches = branches.Where(s => s.trade_type == queryType.Trim());
            }

            // Rows with an empty or null branch number are left out, so they can never match an
            // apply_branch_no.
            var bGrp = Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);

            // This is a left join: stores without a matching apply store still appear, with null
            // apply fields.
            var am = from t in branches
                     join b in bGrp on t.apply_branch_no equals b.branch_no into left1
                     from l1 in left1.DefaultIfEmpty()
                     select new BranchDTO
                     {
                         id = t.branch_no,
                         name = t.branch_name,
                         man = t.branch_man,
                         tel = t.branch_tel,
                         apply_branch_no = l1.branch_no,
                         apply_branch_name = l1.branch_name
                     };
            // Counted before paging, so total is the full filtered size.
            total = am.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based; with pageIndex 3 and pageSize 20, this skips 40 rows and
                // takes 20.
                am = am.OrderBy(i => i.id).Skip((int)(pageSize * (pageIndex - 1))).Take((int)pageSize);
            }
            return am.ToList();
        }
    }
}
