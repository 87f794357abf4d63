/*
 * Builds a list of filter expressions over branch rows from a caller-supplied parameter
 * dictionary, runs them in one repository query sorted by branch_clsno, and joins each hit to the
 * branch named in its apply_branch_no to produce BranchDTO rows. Every filter goes into one shared
 * list that is handed whole to Repository.Query. Rows flagged closed are always excluded; the
 * other filters depend on a system setting, the area flag and which dictionary keys are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.Entity;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        /// <summary>
        /// Each present dictionary value is read through dynamic ToObject&lt;string&gt;(), so it
        /// must support that call at runtime, as a Newtonsoft JToken does; an absent key becomes ""
        /// and its filter is skipped.
        /// </summary>
        public List<BranchDTO> MQueryBranchesForSheet(bool isArea, string areaNo, Dictionary<string, object> queryParams, string CurrentBranchNo)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> queryBranchesParams = new List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>>();

            //通过自定义参数来简化查询条件
            string branchHeader = queryParams.ContainsKey("branchHeader") ? ((dynamic)queryParams["branchHeader"]).ToObject<string>() : "";
            // The "query" key supplies the free-text search applied to both branch number and
            // branch name further down.
            string idName = queryParams.ContainsKey("query") ? ((dynamic)queryParams["query"]).ToObject<string>() : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? ((dynamic)queryParams["tradeType"]).ToObject<string>() : "";
            string filterTradeType = queryParams.ContainsKey("filterTradeType") ? ((dynamic)queryParams["filterTradeType"]).ToObject<string>() : "";
            string filterBranchNo = queryParams.ContainsKey("filterBranchNo") ? ((dynamic)queryParams["filterBranchNo"]).ToObject<string>() : "";
            string onlyBranchNo = queryParams.ContainsKey("onlyBranchNo") ? ((dynamic)queryParams["onlyBranchNo"]).ToObject<string>() : "";
            string specialPara = queryParams.ContainsKey("specialPara") ? ((dynamic)queryParams["specialPara"]).ToObject<string>() : "";

            // Only rows whose IsClose equals the string "1" are dropped here.
            queryBranchesParams.Add(s => s.IsClose != "1");


            // When garritix_in_out is "0", only branches whose first four characters equal the current
            // branch number are kept, e.g. "0001" keeps "000105".
            if (_sysSetSrv.GetSystemValByVarId("garritix_in_out", "0", true) == "0")
            {
                queryBranchesParams.Add(e => e.branch_no.Substring(0, 4).Equals(CurrentBranchNo));
            }

            // When isArea is true, areaNo must not be null, because Trim runs before the emptiness
            // test.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                queryBranchesParams.Add(e => e.branch_clsno == areaNo.Trim());
                // Drops branches whose four-character prefix is the number of a trade_type "1"
                // branch, or of a branch headed by one. For example, if "0002" has type "1" and
                // "0003" has header "0002", then "000201" and "000305" are both removed.
                queryBranchesParams.Add(e => !Repository.t_bd_branch_info.Where(tb => tb.trade_type == "1").Select(tb => tb.branch_no).Contains(e.branch_no.Substring(0, 4))
                    && !Repository.t_bd_branch_info.Where(tb2 => Repository.t_bd_branch_info.Where(tb3 => tb3.trade_type == "1").Select(tb3 => tb3.branch_no).Contains(tb2.branch_header)).Select(tb2 => tb2.branch_no).Contains(e.branch_no.Substring(0, 4)));
            }

            if (!string.IsNullOrEmpty(tradeType))
            {
                // Pipe-separated codes, e.g. "0|2", keep only branches of trade type "0" or "2";
                // filterTradeType below removes the listed types instead.
                var codes = tradeType.Split('|').ToList();
                queryBranchesParams.Add(s => codes.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var codes = filterTradeType.Split('|').ToList();
                queryBranchesParams.Add(s => !codes.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterBranchNo))
            {
                // Uses substring containment, not a prefix test, so "01" also excludes "0010" and
                // "0100"; onlyBranchNo keeps matches the same way.
                queryBranchesParams.Add(s => !s.branch_no.Contains(filterBranchNo));
            }

            if (!string.IsNullOrEmpty(onlyBranchNo))
            {
                queryBranchesParams.Add(s => s.branch_no.Contains(onlyBranchNo));
            }

            if (!string.IsNullOrEmpty(specialPara))
            {
                // Only the three listed values add a preset filter from GlobalContext.Gvar. Any
                // non-empty value, recognised or not, still turns off the branchHeader filter
                // below.
                if (specialPara == "DI_branchno")
                {
                    queryBranchesParams.Add(s => s.branch_no == GlobalContext.Gvar.BranchHeader || s.branch_header == GlobalContext.Gvar.BranchHeader);
                }
                else if (specialPara == "DI_branchno2")
                {
                    // Keeps type "3" or "8" branches under the login branch, plus type "0" or "2"
                    // branches whose header is "0000".
                    queryBranchesParams.Add(s => (s.branch_header == GlobalContext.Gvar.LoginBranchNo && (s.trade_type == "3" || s.trade_type == "8")) ||
                        (s.branch_header == "0000" && (s.trade_type == "0" || s.trade_type == "2")));
                }
                else if (specialPara == "DI_branchno3")
                {
                    queryBranchesParams.Add(s => s.branch_header == GlobalContext.Gvar.BranchHeader);
                }
            }

            if (!string.IsNullOrEmpty(idName))
            {
                queryBranchesParams.Add(s => s.branch_no.Contains(idName) || s.branch_name.Contains(idName));
            }
            if (!string.IsNullOrEmpty(branchHeader) && string.IsNullOrEmpty(specialPara))
            {
                queryBranchesParams.Add(s => s.branch_no.Contains(branchHeader));
            }

            // The whole accumulated filter list is passed in one call, with branch_clsno as the
            // ordering key.
            var branchesAll = Repository.Query<t_bd_branch_info, string>(queryBranchesParams, e => e.branch_clsno, true);
            var SyBranchesAll = Repository.t_bd_branch_info.Where(p => (p.branch_no != "" && p.branch_no != null));
            // GroupJoin followed by SelectMany over DefaultIfEmpty is the LINQ left-join pattern,
            // pairing each queried branch with the branch whose number equals its apply_branch_no.
            // ToList runs the query here.
            var branches = branchesAll.GroupJoin(SyBranchesAll, area => area.apply_branch_no, @base => @base.branch_no, (p, left1) => new { p = p, left1 = left1 })
                .SelectMany(h1 => h1.left1.DefaultIfEmpty(), (joined, l1) => new BranchDTO
                {
                    //经销商编码
                    id = joined.p.branch_no
                    //经销商名
                    ,
                    name = joined.p.branch_name
                    //联系人 
                    ,
                    man = joined.p.branch_man
                    //电话 
                    ,
                    tel = joined.p.branch_tel
                    ,
                    apply_branch_no = l1.branch_no
                    ,
                    apply_branch_name = l1.branch_name
                })
                .ToList();

            // ToList never yields null, so callers receive an empty list when no branch matches.
            return branches;
        }
    }
}
