/*
 * Builds the list of open branches offered on a sheet, narrowed by optional query parameters. Each
 * parameter that is present adds one predicate to a list, and Repository.Query applies the whole
 * list with branch_clsno as the ordering key. The resulting branches are then left-joined to the
 * branch named in their apply_branch_no and projected into BranchDTO.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EvmetorRepository = EVMETOR.ESHOP5.Infrastructure.Repositories.EvmetorRepository;
using System;
using System.Linq;
using Quartz;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using EVMETOR.ESHOP5.PublicComponent;
using Quartz.Impl;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共APP类
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// Each present value is read through dynamic with ToObject&lt;string&gt;(), so it must
        /// expose that method, as a Newtonsoft JToken does. A missing key yields an empty string,
        /// which leaves that filter off.
        /// </summary>
        public List<BranchDTO> MQueryBranchesForSheet(bool isArea, string areaNo,Dictionary<string,object> queryParams)
        {
            var whereLambdas = new List<Expression<Func<t_bd_branch_info, bool>>>();
            string tradeType = (queryParams.ContainsKey("branchHeader")) ? ((dynamic)queryParams["branchHeader"]).ToObject<string>() : "";
            string idName = (queryParams.ContainsKey("query")) ? ((dynamic)queryParams["query"]).ToObject<string>() : "";
            string tradeTypes = (queryParams.ContainsKey("tradeType")) ? ((dynamic)queryParams["tradeType"]).ToObject<string>() : "";
            string filterTradeTypes = (queryParams.ContainsKey("filterTradeType")) ? ((dynamic)queryParams["filterTradeType"]).ToObject<string>() : "";
            string filterBranchNo = (queryParams.ContainsKey("filterBranchNo")) ? ((dynamic)queryParams["filterBranchNo"]).ToObject<string>() : "";
            string onlyBranchNo = (queryParams.ContainsKey("onlyBranchNo")) ? ((dynamic)queryParams["onlyBranchNo"]).ToObject<string>() : "";
            string specialPara = (queryParams.ContainsKey("specialPara")) ? ((dynamic)queryParams["specialPara"]).ToObject<string>() : "";

            whereLambdas.Add(tb => tb.IsClose != "1");
            // When isArea is true, areaNo must not be null, because Trim is called on it before
            // the emptiness check.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                whereLambdas.Add(e => e.branch_clsno == areaNo.Trim());
                // Drops branches whose first four characters of branch_no equal a branch with
                // trade_type "1", or equal a branch headed by such a branch. For example, if
                // "1001" has trade_type "1", branch "100105" is excluded.
                whereLambdas.Add(e => !Repository.t_bd_branch_info.Where(tb => tb.trade_type == "1").Select(tb => tb.branch_no).Contains(e.branch_no.Substring(0, 4))
                    && !Repository.t_bd_branch_info.Where(tb2 => Repository.t_bd_branch_info.Where(tb3 => tb3.trade_type == "1").Select(tb3 => tb3.branch_no).Contains(tb2.branch_header)).Select(tb2 => tb2.branch_no).Contains(e.branch_no.Substring(0, 4)));
            }

            if (!string.IsNullOrEmpty(tradeTypes))
            {
                // A value such as "3|8" becomes ["3","8"], so only those trade types are kept.
                List<string> arr = tradeTypes.Split('|').ToList();
                whereLambdas.Add(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                List<string> arr = filterTradeTypes.Split('|').ToList();
                // Uses the same '|' format as tradeType, but removes the listed trade types
                // instead.
                whereLambdas.Add(s => !arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterBranchNo))
            {
                // This is a substring test, not equality: "01" removes both "0101" and "1012".
                whereLambdas.Add(s => !s.branch_no.Contains(filterBranchNo));
            }

            if (!string.IsNullOrEmpty(onlyBranchNo))
            {
                whereLambdas.Add(s => s.branch_no.Contains(onlyBranchNo));
            }

            if (!string.IsNullOrEmpty(specialPara))
            {
                // An unrecognised specialPara adds no predicate here, but it still switches off
                // the branchHeader filter further down.
                if (specialPara == "DI_branchno")
                {
                    // Keeps the current header branch itself and every branch it heads.
                    whereLambdas.Add(s => s.branch_no == GlobalContext.Gvar.BranchHeader || s.branch_header == GlobalContext.Gvar.BranchHeader);
                }
                //特殊处理自营超市，当作网点下单报表登陆的处理
                else if (specialPara == "DI_branchno2")
                {
                    // Keeps trade types 3 or 8 under the login branch, plus trade types 0 or 2
                    // under header "0000".
                    whereLambdas.Add(s => (s.branch_header == GlobalContext.Gvar.LoginBranchNo && (s.trade_type == "3" || s.trade_type == "8")) || (s.branch_header == "0000" && (s.trade_type == "0" || s.trade_type == "2")));
                }
                //特殊处理帮助中心，当作网点下单报表登陆的处理
                else if (specialPara == "DI_branchno3")
                {
                    whereLambdas.Add(s => s.branch_header == GlobalContext.Gvar.BranchHeader);
                }

            }

            if (!string.IsNullOrEmpty(idName))
            {
                // The search text may match either the number or the name.
                whereLambdas.Add(s => s.branch_no.Contains(idName) || s.branch_name.Contains(idName));
            }
            // The branchHeader value is matched as a substring of branch_no, and only when no
            // specialPara is given.
            if (!string.IsNullOrEmpty(tradeType) && string.IsNullOrEmpty(specialPara))
            {
                whereLambdas.Add(s => s.branch_no.Contains(tradeType));
            }


            IQueryable<t_bd_branch_info> tb1 = Repository.Query(whereLambdas, e => e.branch_clsno, true);

            var data = (from p in tb1
                        join tb in Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null) on p.apply_branch_no equals tb.branch_no into left1
                        from l1 in left1.DefaultIfEmpty()
                        select new BranchDTO
                        {
                            id = p.branch_no,
                            name = p.branch_name,
                            man = p.branch_man,
                            tel = p.branch_tel,
                            apply_branch_no = l1.branch_no,
                            apply_branch_name = l1.branch_name
                        }).ToList();

            // ToList above has already executed the query, so this list is fully materialised.
            return data;
        }
    }
}
