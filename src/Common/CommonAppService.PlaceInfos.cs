/*
 * Query methods on CommonAppService that look up places, cost-type codes and parameter settings.
 * The first three build a list of filter expressions, pass it to Repository.Query with a sort key,
 * and project the rows into DTOs before ToList runs the query. In both place queries, branch
 * "0000" skips the caller-branch filter.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        public List<PlaceInfoDTO> QueryPalceInfoById(string id, string branchNo)
        {
            // A null id throws on Trim. An empty or whitespace-only id returns null rather than an
            // empty list.
            if (String.IsNullOrEmpty(id.Trim()))
                return null;
            var filter = new List<Expression<Func<t_bd_item_place, bool>>>();
            // Contains matches part of a place number, so several rows sorted by place_no can come
            // back.
            filter.Add(e => e.place_no.Contains(id.Trim()));
            filter.Add(e => e.status.Trim() == "0");
            // Any branch other than "0000" limits results to an exact branch_no match.
            if (branchNo != "0000")
                filter.Add(e => e.branch_no == branchNo);
             var query = Repository.Query(filter, e => e.place_no, true)
                .Select(o => new PlaceInfoDTO()
                {
                    place_no = o.place_no,
                    place_name = o.place_name.Trim()
                });
            return query.ToList();
        }
        public List<PlaceInfoDTO> QueryPalceInfos(string query, int? pageIndex, int? pageSize, string branchNo, string filterBranchNo, out int total)
        {
            var filter = new List<Expression<Func<t_bd_item_place, bool>>>();
            // A null query throws on Trim. A blank query adds no text filter, so every active
            // place is listed.
            if (!String.IsNullOrEmpty(query.Trim()))
            {
                filter.Add(e => e.place_no.Contains(query.Trim()) || e.place_name.Contains(query.Trim()));
            }
            filter.Add(e => e.status.Trim() == "0");
            if (branchNo != "0000")
            {
                // Compares the first four characters of branch_no, so branchNo "0101" matches
                // "010105". Rows marked "ALL" are also kept.
                filter.Add(e =>e.branch_no.Substring(0,4)==branchNo||e.branch_no.Equals("ALL"));
            }
            if (!String.IsNullOrEmpty(filterBranchNo))
            {
                filter.Add(a => a.branch_no == filterBranchNo);
            }
            // Repository.Query fills total and pages the rows by pageIndex and pageSize.
            var result = Repository.Query(filter, e => e.place_no, true, pageIndex, pageSize, out total)
                .Select(o => new PlaceInfoDTO()
                {
                    place_no = o.place_no,
                    place_name = o.place_name.Trim()
                });
            return result.ToList();
        }
        
        public virtual List<MItemDTO> MQueryCostTypes(Dictionary<string,object> dicQueryParams, string currentOperId,string currentBranchNo)
        {
            IQueryable<t_bd_base_code> result = null;
            var filter = new List<Expression<Func<t_bd_base_code, bool>>>();
            // With no "topNum" entry, 20 rows are returned. A non-numeric value makes
            // Convert.ToInt32 throw.
            var topNum=20;
            if (dicQueryParams.ContainsKey("topNum"))
            {
                topNum=System.Convert.ToInt32(dicQueryParams["topNum"]);
            }
            var searchVal = "";
            if (dicQueryParams.ContainsKey("searchVal"))
            {
                // A value that is not a string makes the cast throw.
                searchVal=(string)dicQueryParams["searchVal"];
                filter.Add(p =>
                    p.code_id.Contains(searchVal)
                    || p.code_name.Contains(searchVal)
                );
            }
            filter.Add(p => p.type_no.Equals("IN"));
            // Take runs after the sort, so it keeps the first topNum codes in code_name order.
            result = Repository.Query(filter, e => e.code_name, true).Take(topNum);
            var dic = result.Select(p => new MItemDTO()
            {
                item_no=p.code_id,
                item_name=p.code_name
            });
            return dic.ToList();
        }
        
		public List<ItemParamDTO> QueryItemParam()
		{
			// There is no filter or paging here, so every parameter setting row is returned.
			var query = Repository.t_bd_parameter_setting;
			var result = query.Select(t => new ItemParamDTO()
			{
				id = t.setting_no,
				name = t.setting_name,
			});
			return result.ToList();
		}

    }
}
