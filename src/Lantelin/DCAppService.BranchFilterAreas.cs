/*
 * Builds LINQ filter predicates for branch records from a loosely typed parameter dictionary, and
 * runs a paged branch-area query. CreateBranchWhereExpression reads optional string parameters,
 * each defaulting to empty when its key is absent, and adds one predicate per supplied filter.
 * QueryBranchAreas gets area predicates from CreateBranchAreaWhereExpression, passes them to the
 * repository ordered by branch_clsno, then converts the rows using the same queryParams.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Linq.Expressions;

using System.Drawing.Imaging;
using EVMETOR.ISHOP4.BLL;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService
    {
        public virtual List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // Values are called dynamically with ToObject<string>, so any present value must
            // expose that method at runtime, as a Newtonsoft JToken does.
            string query = queryParams.ContainsKey("query") ? ((dynamic)queryParams["query"]).ToObject<string>() : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? ((dynamic)queryParams["tradeType"]).ToObject<string>() : "";
            string filterTradeType = queryParams.ContainsKey("filterTradeType") ? ((dynamic)queryParams["filterTradeType"]).ToObject<string>() : "";
            string clsNo = queryParams.ContainsKey("clsNo") ? ((dynamic)queryParams["clsNo"]).ToObject<string>() : "";
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Unlike the others, this value is not converted with ToObject, so it must already
            // convert to string at runtime before Trim is called below.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";

            var tradeTypeStr = tradeType;
            var filterTradeTypeStr = filterTradeType;
            var arrayString = tradeTypeStr;

            List<Expression<Func<t_bd_branch_info, bool>>> whereE = new List<Expression<Func<t_bd_branch_info, bool>>>();

            // Closed branches, those with IsClose equal to "1", are excluded in every case.
            whereE.Add(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                whereE.Add(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(arrayString))
            {
                // A pipe-separated value such as "1|2" becomes ["1","2"], and only branches whose
                // trade_type is in that list are kept.
                var arr = arrayString.Split('|').ToList();
                whereE.Add(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypeStr))
            {
                var arr = filterTradeTypeStr.Split('|').ToList();
                // The same format here removes the listed trade types instead.
                whereE.Add(s => !arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                whereE.Add(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            // Because of short-circuiting, areaNo is only trimmed when isArea is true.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                whereE.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000");
            }
            else
            {
                // For a non-head login such as "0012", only branches whose number starts with
                // "0012" match.
                if (loginBranchNo.Trim() != "0000")
                {
                    whereE.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
                else
                {
                    whereE.Add(e => e.branch_header == "0000");
                }
            }

            return whereE;
        }

        public virtual List<BranchAreaDTO> QueryBranchAreas(bool isArea, string areaNo, Dictionary<string, object> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_bd_branch_area, bool>>> whereE = new List<Expression<Func<t_bd_branch_area, bool>>>();
            whereE = CreateBranchAreaWhereExpression(isArea, areaNo, queryParams);

            // The repository sets total through the out parameter alongside the requested page.
            var list = Repository.Query<t_bd_branch_area, string>(whereE, e => e.branch_clsno, true, pageIndex, pageSize, out total);

            var returnlist = Convert2BranchAreaDTO(list, queryParams);
            return returnlist;
        }
    }
}
