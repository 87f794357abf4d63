/*
 * Builds a list of filter expressions over branch records from a caller-supplied parameter
 * dictionary, always excluding closed branches and adding optional branch-number, trade-type, area
 * and login-branch conditions; the caller receives the expressions unapplied.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using Gma.QrCodeNet.Encoding;
using System.Net.Http.Headers;
using System.Net.Http;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.AutoMapper;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService

    {
        public virtual List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> exprs = new List<Expression<Func<t_bd_branch_info, bool>>>();
            // Each value is read through dynamic ToObject<string>(), so it must expose that
            // method; a missing key becomes an empty string.
            string query = queryParams.ContainsKey("id") ? ((dynamic)queryParams["id"]).ToObject<string>() : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? ((dynamic)queryParams["tradeType"]).ToObject<string>() : "";
            string filterTradeType = queryParams.ContainsKey("filterTradeType") ? ((dynamic)queryParams["filterTradeType"]).ToObject<string>() : "";
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Unlike the keys above, this value is used as-is rather than through ToObject.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            exprs.Add(b => b.IsClose != "1");//过滤关闭门店
            if (!String.IsNullOrEmpty(query.Trim()) && !String.IsNullOrWhiteSpace(query.Trim()))
            {
                exprs.Add(e => e.branch_no.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(tradeType))
            {
                // A pipe-separated list such as "A|B" keeps only rows whose trade_type equals "A"
                // or "B".
                var arr = tradeType.Split('|').ToList();
                exprs.Add(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                // Same format as tradeType, but listed trade types are excluded instead.
                exprs.Add(s => !arr.Contains(s.trade_type));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                exprs.Add(e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000");
            }
            else
            {
                // Without an area filter, a login branch like "0012" keeps branches whose number
                // starts with "0012", such as "00120005"; login "0000" instead keeps rows whose
                // branch_header is "0000".
                if (loginBranchNo.Trim() != "0000")
                    exprs.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                else
                    exprs.Add(e => e.branch_header == "0000");
            }
            return exprs;
        }
    }
}
