/*
 * Returns one page of salesman records as DTOs. It builds a list of filter expressions and passes
 * them to the repository query. Status and search-text filters come first. The branch scope then
 * depends on the operator. When the "branch_data_grant" system value is "1" and the operator is
 * flagged, the scope comes from granted branch prefixes. Otherwise it is derived from parent and
 * child branch lists, except for super-grant operators, who get no branch filter.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        #region 业务员
        /// <summary>
        /// 查询业务员
        /// </summary>
        /// <param name="CurrentBranchNo">网点ID</param>
        /// <param name="CurrentOperId">操作表员id</param>
        /// <param name="query">查询类型</param>
        /// <param name="sale_status">状态（0可用，1不可用）</param>
        /// <param name="pageIndex">页号</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="total">总数</param>
        public List<SaleManDTO> QuerySaleMans(string CurrentBranchNo, string CurrentBranchTradeType, bool IsAreaLogin, string CurrentAreaNo, string CurrentOperId, string query, string sale_status, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Entity.t_rm_saleman, bool>>> where = new List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Entity.t_rm_saleman, bool>>>();
            // A status of "0" or "1" filters exactly, and a blank status hides status "1". Any
            // other value adds no status filter.
            if(!string.IsNullOrWhiteSpace(sale_status) && (sale_status == "0"|| sale_status == "1"))
            {
                where.Add(a => a.sale_status == sale_status);
            }
            else if(string.IsNullOrWhiteSpace(sale_status))
            {
                where.Add(a => a.sale_status != "1");
            }
            

            // The trimmed text may match part of either the id or the name.
            if (!string.IsNullOrWhiteSpace(query))
            {
                where.Add(e => e.sale_id.Contains(query.Trim()) || e.sale_name.Contains(query.Trim()));
            }

            // The system value defaults to "0", so grant-based scoping applies only when it is
            // explicitly set to "1" and the operator is flagged.
            if(_sysSetSrv.GetSystemValByVarId("branch_data_grant", "0", true) == "1" && _grantSrv.BranchDataGrantFlag(CurrentOperId))
            {
                var operGrant = new OperGrantService();
                var grantBraList = operGrant.GetGrantBranchList(CurrentOperId);
                where.Add(m => grantBraList.Contains(m.branch_no.Substring(0, 4)));
            }
            else
            {
                // Super-grant operators skip this whole block, so only the status and text filters
                // apply to them.
                if (!_operGrant.SuperGrant_flag(CurrentOperId))
                {
                    var d = new EvmetorRepository();
                    // This yields every branch number whose first four characters equal a branch
                    // with trade_type "1".
                    var list = from a in d.t_bd_branch_info 
                               join b in d.t_bd_branch_info on a.branch_no equals b.branch_no.Substring(0, 4) 
                               where a.trade_type == "1" select b.branch_no;
                    if (CurrentBranchTradeType == "1")
                    {
                        // For a trade-type "1" current branch, parents are narrowed to numbers
                        // starting with CurrentBranchNo.
                        list = list.Where(a => a.StartsWith(CurrentBranchNo));
                    }
                    var lstParent = new List<string>();
                    // If nothing matches, lstParent stays empty, so later Contains checks simply
                    // fail.
                    if (list.Any())
                    {
                        lstParent = list.ToList();
                    }
                    //选择的父节点对应可用的所有子节点
                    var lstChild = new List<string>();
                    // Children are branches, other than trade_type "5", headed by a parent. They
                    // are expanded to every branch number sharing their four-character prefix.
                    var list2 = from a in d.t_bd_branch_info where a.trade_type != "5" && lstParent.Contains(a.branch_header) select a.branch_no;
                    list2 = from a in list2 join b in d.t_bd_branch_info on a equals b.branch_no.Substring(0, 4) select b.branch_no;
                    if (list2.Any())
                    {
                        lstChild = list2.ToList();
                    }

                    // Area login keeps the area-granted prefixes and adds a filter that rejects
                    // parent and child branches unless the branch_no is "ALL".
                    if (IsAreaLogin) //分区登录，根据业务员(网点)分区无限上溯
                    {
                        var operGrant = new OperGrantService();
                        var grantBraList = operGrant.GetGrantBranchForSheet(CurrentOperId, CurrentBranchNo, IsAreaLogin, CurrentAreaNo);

                        var grantBraArry = grantBraList.GrantBranchNoList();


                        where.Add(m => grantBraArry.Contains(m.branch_no.Substring(0, 4)));
                        where.Add(e => (!lstChild.Contains(e.branch_no) && !lstParent.Contains(e.branch_no)) || e.branch_no == "ALL");
                    }
                    else
                    {
                        // Trade type "1" keeps parent, child or "ALL" branches, and "0" excludes
                        // both lists. Any other type matches by prefix, so CurrentBranchNo "0101"
                        // matches "010105".
                        if (CurrentBranchTradeType == "1")
                        {
                            where.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no) || e.branch_no == "ALL");
                        }
                        else if (CurrentBranchTradeType == "0")
                        {
                            where.Add(e => !lstChild.Contains(e.branch_no) && !lstParent.Contains(e.branch_no));
                        }
                        else
                        {
                            where.Add(m => m.branch_no.Substring(0, 4) == CurrentBranchNo || m.branch_no == "ALL");
                        }
                    }
                }
            }
            // Results are ordered by sale_id. The optional paging values and total are passed
            // through to Repository.Query.
            var data = Repository.Query(where, e => e.sale_id, true, pageIndex, pageSize, out total);
            // Name and branch_no are trimmed in the DTO.
            return data.Select(e => new SaleManDTO { id = e.sale_id, name = e.sale_name.Trim(),branch_no = e.branch_no.Trim()}).ToList();
        }
        #endregion
    }
}
