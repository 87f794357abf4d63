/*
 * Builds a filtered and optionally paged list of open branches from the branch table, with each
 * branch's apply branch resolved by a left join. The filters are applied in order: search text,
 * class prefix, then either an area rule or a login-branch rule, then included and excluded trade
 * types and an exact trade type. Every filter stays a deferred query until the count and the final
 * list are read.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoBackAppService
    {
        /// <summary>
        /// The query, clsNo, areaNo and loginBranchNo arguments are trimmed without a null check,
        /// so callers pass empty strings rather than null. The total is counted before paging.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo,
            string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId,
            string chainStoreType = "0", string isRptQuery = "0", string queryType = "")
        {
            bool qb3 = false;
            // A chain store type of "2" is handled like "1" by the area filter below.
            if (chainStoreType == "2")
            {
                qb3 = true;
                chainStoreType = "1";
            }
            total = 1;
            var i = from s in Repository.t_bd_branch_info where s.IsClose != "1" select s;
            // The search text matches a substring of either the branch number or the branch name.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                i = i.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                i = i.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            //选择的是区域
            if (isArea &&!string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Keeps branches whose class number starts with the area code; for example, area
                // "01" keeps class "0105".
                i = (from e in i where e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim() select e);
                // These are the numbers of branches with trade type "1". The list is loaded into
                // memory, and the Contains calls below compare them against the first four
                // characters of each branch number.
                var chainStoreBranches = (from e in Repository.t_bd_branch_info where e.trade_type == "1" select e.branch_no).ToList();
                // With any value other than "0" or "1", only the area filter applies.
                switch (chainStoreType)
                {
                    case "1":
                        i = (from e in i
                             where e.branch_header == "0000" 
                             && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0,4)) select e);
                        break;
                    case "0":
                        i = (from e in i
                             where e.branch_header == "0000" 
                             || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)) select e);
                        break;
                }
            }
            else
            {
                //登录上来并且登录机构不是总店
                if (loginBranchNo.Trim() != "0000")
                {
                    // For a login branch "1001", branch "100105" is kept, and so is any branch
                    // whose header is "1001".
                    if (loginTradeType == "1")
                    {
                         i = from e in i where e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim() select e ;
                    }                      
                    else
                    {                           
                         //不是旗舰店也不是总店方法
                        if (isRptQuery == "0")
                        {
                            i = from e in i where e.branch_no.Substring(0, 4) == loginBranchNo.Trim() select e;
                        }
                        else
                        {
                            // This query stays deferred and supplies the login branch's header
                            // inside the filter on the next statement.
                            var branch_header = from b in Repository.t_bd_branch_info
                                                where b.branch_no == loginBranchNo.Trim()
                                                select b.branch_header;
                            i = i.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
                        }
                    }
                }
            }
            // This is a pipe-separated list of allowed trade types; for example, "1|3" keeps only
            // types 1 and 3.
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                i = i.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // The inner join keeps only branches whose trimmed number matches a branch whose
                // trade type is not in the excluded list.
                i = i.Join((from q1 in Repository.t_bd_branch_info
                            where (!contrainTradeTypes.Contains("5") && q1.branch_no.Trim().Length == 4
                               || true)
                               && !arr.Contains(q1.trade_type)
                            select q1),
                           q => q.branch_no.Trim(),
                           r => r.branch_no.Trim(),
                           (q1, r) => q1);
            }
            if (!string.IsNullOrEmpty(queryType))
            {
                i = i.Where(s => s.trade_type == queryType.Trim());
            }
            // Blank and null branch numbers are left out, so an empty apply_branch_no never
            // matches.
            var ctx = (from s in Repository.t_bd_branch_info where s.branch_no != "" && s.branch_no != null select s);
            // Because of the left join, branches without a matching apply branch still appear,
            // with null apply fields.
            var dic = (from t in i
                       join left1 in ctx on t.apply_branch_no equals left1.branch_no into grp
                       from l1 in grp.DefaultIfEmpty()
                       select new BranchDTO
                       {
                           id = t.branch_no,
                           name = t.branch_name,
                           man = t.branch_man,
                           tel = t.branch_tel,
                           apply_branch_no = l1.branch_no,
                           apply_branch_name = l1.branch_name
                       });
            total = dic.Count();
            if (pageIndex != null && pageSize != null)
            {
                // The page index is one-based; for example, page 3 with size 20 skips 40 rows and
                // takes 20. Ordering by id applies only when paging.
                dic = dic.OrderBy(b => b.id).Skip((int)(pageSize * (pageIndex - 1))).Take((int)pageSize);
            }
            return dic.ToList();
        }
    }
}
