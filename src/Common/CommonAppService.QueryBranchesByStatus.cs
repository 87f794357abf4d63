/*
 * Builds a list of branch records from the branch table by stacking optional filters onto one
 * deferred query: closed status, a number or name match, a class prefix, a region or login-branch
 * scope, and included, excluded or exact trade types. Each branch is then left-joined to the
 * branch named by its apply_branch_no to fill the applicant fields of BranchDTO. The total is
 * counted before paging, so it covers every match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
			/// <summary>
			/// 获取网点信息集合
			/// </summary>
			/// <param name="loginBranchNo">登录用户网点编号</param>
			/// <param name="isArea">是否按大区查询</param>
			/// <param name="areaNo">大区分旬局编号</param>
			/// <param name="clsNo">网点分类编码</param>
			/// <param name="contrainTradeTypes">包含的业务类型集合</param>
			/// <param name="filterTradeTypes">过滤业务类型集合</param>
			/// <param name="status">查询网点状态</param>
			/// <param name="query">查询条件（网点编号或网点名称）</param>
			/// <param name="isRptQuery">是否报表管理功能查询</param>
			/// <param name="pageIndex">当前页码</param>
			/// <param name="pageSize">每页数量</param>
			/// <param name="total">总数量</param>
			/// <returns>网点信息集合</returns>
			public List<BranchDTO> QueryBranches(string loginBranchNo,bool isArea,string areaNo,string clsNo,string contrainTradeTypes,string filterTradeTypes, string status, string query, int? pageIndex,int? pageSize, out int total, string loginTradeType = "", string isRptQuery = "0", string queryType = "")
			{
				// query, clsNo and loginBranchNo are trimmed unconditionally, so callers must pass
				// non-null strings, using an empty string for "no filter".
				var queryArgs = new { loginBranchNo = loginBranchNo, areaNo = areaNo, clsNo = clsNo, query = query, queryType = queryType };
                // The out parameter must be assigned on every path; this value is overwritten by
                // the real count further down.
                total = 1;

				var branchInfos = Repository.t_bd_branch_info.AsQueryable();

				
				//是否查询已关闭网点
				if (null == status || string.IsNullOrEmpty(status))
					branchInfos = branchInfos.Where(b => b.IsClose != "1");
			
						
				//按编号或名称查询
				if (!string.IsNullOrEmpty(queryArgs.query.Trim()) && !string.IsNullOrWhiteSpace(queryArgs.query.Trim()))
					branchInfos = branchInfos.Where(e => e.branch_no.Contains(queryArgs.query.Trim()) || e.branch_name.Contains(queryArgs.query.Trim()));

				//按网点分类查询
				if (!string.IsNullOrEmpty(queryArgs.clsNo.Trim()) && !string.IsNullOrWhiteSpace(queryArgs.clsNo.Trim()))
					branchInfos = branchInfos.Where(e => e.branch_clsno.StartsWith(queryArgs.clsNo.Trim()));

				//按大区查询
				if (isArea && !string.IsNullOrEmpty(queryArgs.areaNo.Trim()))
					branchInfos = branchInfos.Where(e => e.branch_clsno.Substring(0, queryArgs.areaNo.Trim().Length) == queryArgs.areaNo.Trim());
				else
				{
					//非签约管理员查询
					if (queryArgs.loginBranchNo.Trim() != "0000")
					{
						//移动网点管理员
						if (loginTradeType == "1")
						{
							// Login "1201" sees "120105" through the four-character prefix, and
							// also any branch whose header is "1201".
							branchInfos = branchInfos.Where(e => e.branch_no.Substring(0, 4) == queryArgs.loginBranchNo.Trim() || e.branch_header == queryArgs.loginBranchNo.Trim());
						}
						else
						{
							// The default "0" limits results to the login prefix; any other value
							// switches to report scope.
							if(isRptQuery == "0")
								branchInfos = branchInfos.Where(e =>  e.branch_no.Substring(0, 4)==queryArgs.loginBranchNo.Trim());
							else
							{
								//报表管理功能
								var branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == queryArgs.loginBranchNo.Trim()).Select(b => b.branch_header);
								// branch_header stays a subquery here; a branch is kept when its
								// header prefix or its number prefix appears among the login
								// branch's header values.
								branchInfos = branchInfos.Where(e => branch_header.Contains(e.branch_header.Substring(0, 4)) || branch_header.Contains(e.branch_no.Substring(0, 4)));
							}

						}
					}
				}
				//按包含的业务类型查询
				if (!string.IsNullOrEmpty(contrainTradeTypes))
				{
					// "1|3" becomes ["1","3"], and trade_type must equal one of them exactly.
					var containArr = new { arr = contrainTradeTypes.Split('|').ToList() };
					branchInfos = branchInfos.Where(s => containArr.arr.Contains(s.trade_type));
				}


				//按过滤的业务类型查询
				if (!string.IsNullOrEmpty(filterTradeTypes))
				{
					var filterArr = new { arr = filterTradeTypes.Split('|').ToList() };
					// Only four-character branch numbers are taken as parent branches, and only
					// those whose trade type is not excluded.
					var branchIds = Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !filterArr.arr.Contains(t.trade_type));

					// The inner join drops any branch whose first four characters match no kept
					// parent, so excluding a parent's trade type removes its whole group.
					branchInfos = branchInfos.Join(branchIds, q1 => q1.branch_no.Trim().Substring(0, 4), r => r.branch_no.Trim(), (q1, r) => q1);
				}

				//按网点类型查询
				if (!string.IsNullOrEmpty(queryArgs.queryType))
				{
					branchInfos = branchInfos.Where(s => s.trade_type == queryArgs.queryType.Trim());
				}

				//关联可申请网点
				var branchs =
					branchInfos.GroupJoin(Repository.t_bd_branch_info.Where(s=>(s.branch_no!="") && (s.branch_no!=null)),
					t => t.apply_branch_no, b => b.branch_no, (t, left1) => new
					{
						t = t,
						left1 = left1
					}).SelectMany(joined => joined.left1.DefaultIfEmpty(),
					(joined, l1) => new BranchDTO
					{
						id = joined.t.branch_no,
						name = joined.t.branch_name,
						man = joined.t.branch_man,
						tel = joined.t.branch_tel,
						apply_branch_no = l1.branch_no,
						apply_branch_name = l1.branch_name
					});

				// Counted before Skip and Take, so total is the full match count.
				total = branchs.Count();
				if (pageIndex.HasValue && pageSize.HasValue)
				{
					// Pages are 1-based; pageIndex 3 with pageSize 20 skips 40 and takes 20.
					branchs = branchs.OrderBy(i => i.id).Skip<BranchDTO>(( pageSize.Value*(pageIndex.Value-1) )).Take<BranchDTO>(pageSize.Value);
				}
                return branchs.ToList<BranchDTO>();
			}	
    }
}
