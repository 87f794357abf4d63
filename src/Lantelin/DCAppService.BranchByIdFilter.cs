/*
 * Builds a list of predicate expressions over t_bd_branch_info from request query parameters, for
 * a caller to apply to a branch query. One predicate is always present, so the list is never
 * empty.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Lantelin;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        public virtual List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            var list = new List<Expression<Func<t_bd_branch_info, bool>>>();
            // Absent keys become empty strings, so each optional filter below is simply skipped.
            string query = queryParams.ContainsKey("id") ? queryParams["id"].ToObject<string>() : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"].ToObject<string>() : "";
            string filterTradeType = queryParams.ContainsKey("filterTradeType") ? queryParams["filterTradeType"].ToObject<string>() : "";
            string type = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";

            // Closed branches are excluded in every case.
            list.Add(m => m.IsClose != "1");

            // An id that is blank or only whitespace adds no filter; otherwise the trimmed id is
            // matched as a substring of branch_no.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                list.Add(e => e.branch_no.Contains(query.Trim()) );

            }

            if (!string.IsNullOrEmpty(tradeType))
            {
                // "A|B" becomes ["A","B"], and only branches whose trade_type is in that list are
                // kept.
                var arr = tradeType.Split('|').ToList();
                //筛选条件为  只能包含 相应的 类型
                list.Add(s => arr.Contains(s.trade_type));
            }

            // 将公司类型 过滤出来 ，这些 不能去访问()
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var   arr = filterTradeType.Split('|').ToList();
                // The same pipe-separated format, but matching trade types are removed instead.
                list.Add(s => !arr.Contains(s.trade_type));
            }

            // If isArea is true but areaNo is blank, this falls through to the login-branch rules.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                list.Add(e => e.branch_clsno == areaNo.Trim()&& e.branch_header == "0000" );
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // Keeps branches whose first four characters equal the login branch, e.g.
                    // "0102" matches "01020005".
                    list.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
                else
                {
                    list.Add(e => e.branch_header == "0000");
                }
            }

            return list;
        }

    }
}
