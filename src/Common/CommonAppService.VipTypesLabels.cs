/*
 * Looks up member (VIP) types and member tags, either by an id fragment or by a paged text search,
 * and returns them as DTOs. Type lookups are narrowed by area: if any rows belong to the requested
 * area, only those are used; otherwise rows marked ALL are used. Each method builds a list of
 * predicate expressions and applies them to the repository's queryable set, ordered by id. It then
 * projects the rows to DTOs with trimmed names, and the database query runs when ToList
 * materializes the result. Type lookups can also put a synthetic ALL option first when the search
 * text fits it.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>  
    /// 公共服务  
    /// </summary>  
    public partial class CommonAppService
    {
        /// <summary>  
        /// 通过id查询会员类型  
        /// </summary>  
        /// <param name="id">Id</param>  
        /// <returns>List VipTypeDTO </returns>  
        public List<VipTypeDTO> QueryVipTypeById(string id,string currentAreaNo =null,bool isShowAllOption=false)
        {
            // id must not be null, since Trim is called on it. An empty or whitespace-only id
            // returns null, not an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            else
            {
                List<Expression<Func<t_rm_vip_type, bool>>> predicates = new List<Expression<Func<t_rm_vip_type, bool>>>();
                if (!String.IsNullOrEmpty(currentAreaNo))
                {
                    // Matches rows of the requested area case-insensitively and excludes ALL rows,
                    // e.g. currentAreaNo "a01" matches branch_clsno "A01".
                    Expression<Func<t_rm_vip_type, bool>> predicateWhere = e => e.branch_clsno.ToUpper() != "ALL" && e.branch_clsno.ToUpper() == currentAreaNo.ToUpper();
                    // This Count runs as its own database query. If the area has no type rows at
                    // all, the lookup falls back to rows whose branch code is ALL instead of
                    // returning nothing.
                    if (Repository.t_rm_vip_type.Where(predicateWhere).Count() > 0)
                    { predicates.Add(predicateWhere); }
                    else { predicates.Add(e => e.branch_clsno.ToUpper() == "ALL"); }
                }
                // This is a substring match, so id "1" also returns types whose id is "10" or
                // "21".
                predicates.Add(t => t.type_id.Contains(id.Trim()));
                IQueryable<t_rm_vip_type> list = Repository.t_rm_vip_type.Select(o => o);
                // Each Where is added to the deferred query, so all predicates are combined with
                // AND.
                foreach (var predicate in predicates)
                {
                    list = list.Where(predicate);
                }
                list = list.OrderBy(o => o.type_id);
                IQueryable<VipTypeDTO> mList = list.Select(o => new VipTypeDTO()
                {
                    id = o.type_id,
                    name = o.type_name.Trim(),
                    memo = o.memo
                });
                List<VipTypeDTO> result;
                if (isShowAllOption)
                {
                    var rList = new List<VipTypeDTO>();
                    rList.AddRange(mList.ToList());
                    // Checks whether the trimmed, upper-cased id is part of "ALL", so "a", "al",
                    // "LL" or "all" qualify. For example, "al" becomes "AL", which "ALL" contains,
                    // so the ALL option is put first.
                    if (!string.IsNullOrEmpty(id) && "ALL".Contains(id.Trim().ToUpper()))
                        rList.Insert(0, new VipTypeDTO { id = "ALL", name = "不做限制" });
                    result = rList;
                }
                else
                {
                    result = mList.ToList();
                }
                return result;
            }
        }

        /// <summary>  
        /// 查询会员类型  
        /// </summary>  
        /// <param name="query"></param>  
        /// <param name="pageIndex"></param>  
        /// <param name="pageSize"></param>  
        /// <param name="total"></param>  
        /// <param name="currentAreaNo">当前selectedArea</param>  
        /// <param name="loginBranchNo">当前login</param>  
        /// <param name="isAreaLogin">是否为区域登录</param>  
        /// <returns></returns>  
        public List<VipTypeDTO> QueryVipTypes(String query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo,bool isAreaLogin, bool isShowAllOption = false)
        {

            List<Expression<Func<t_rm_vip_type, bool>>> predicates = new List<Expression<Func<t_rm_vip_type, bool>>>();
            string vipManageByArea= string.Empty;
            // Any setting value other than "1" means area management is off, and "0" is passed as
            // the default.
            vipManageByArea = _sysSet.GetSystemValByVarId("vip_manage_by_area", "0", true) == "1" ? "1" : "0";
            // The area filter applies only when area management is on and the login is either not
            // branch "0000" or is an area login. Otherwise types of every area are searched.
            if (vipManageByArea == "1" && (loginBranchNo != "0000"  || isAreaLogin == true))
            {
                //开启区域方式  
                //有区域数据则查询区域数据；没有则只查询all数据  
                Expression<Func<t_rm_vip_type, bool>> predicateWhere = e => e.branch_clsno.ToUpper() != "ALL" && e.branch_clsno.ToUpper() == currentAreaNo.ToUpper();
                if (Repository.t_rm_vip_type.Where(predicateWhere).Count() > 0)
                {
                    predicates.Add(predicateWhere);
                }
                else
                {
                    predicates.Add(e => e.branch_clsno.ToUpper() == "ALL");
                }

            }
            

            // query must not be null. Blank text adds no predicate, so every type in scope is
            // returned page by page.
            if (!String.IsNullOrEmpty(query.Trim()))
            {
                // A row matches when either its id or its name contains the trimmed text.
                predicates.Add(e => e.type_id.Contains(query.Trim()) || e.type_name.Contains(query.Trim()));
            }

            // Repository.Query receives the predicates, the sort key and the paging values, and
            // sets total. The ALL option added later is not counted in total and can make the list
            // one item longer than pageSize.
            IQueryable<t_rm_vip_type> list = Repository.Query<t_rm_vip_type, string>(predicates, e => e.type_id, true, pageIndex, pageSize, out total);
            IQueryable<VipTypeDTO> mList = list.Select(e => new VipTypeDTO()
            {
                id = e.type_id,
                name = e.type_name.Trim(),
                memo = e.memo
            });

            if (isShowAllOption)
            {
                var rList = new List<VipTypeDTO>();
                rList.AddRange(mList.ToList());
                // With no search text the ALL option is always offered. With text, it is offered
                // only when the text is part of "ALL", the same rule as in QueryVipTypeById.
                if (!String.IsNullOrEmpty(query))
                {
                    if ("ALL".Contains(query.Trim().ToUpper()))
                        rList.Insert(0, new VipTypeDTO { id = "ALL", name = "不做限制" });
                }
                else
                    rList.Insert(0, new VipTypeDTO { id = "ALL", name = "不做限制" });
                return rList;
            }
            else
            {
                return mList.ToList();
            }
        }


        /// <summary>  
        /// 查询会员类型标签  
        /// </summary>  
        /// <param name="id">Id</param>  
        /// <param name="currentAreaNo"></param>  
        /// <returns>List VipLabelDTO </returns>  
        public List<VipLabelDTO> QueryVipLabelById(string id, string currentAreaNo = null)
        {
            // Same precondition as QueryVipTypeById: a null id throws on Trim, and a blank id
            // returns null.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            else
            {
                List<Expression<Func<t_bd_vip_tag, bool>>> predicates = new List<Expression<Func<t_bd_vip_tag, bool>>>();
                // Tags are matched on a tag_id substring only, with no area narrowing.
                predicates.Add(t => t.tag_id.Contains(id.Trim()));

                IQueryable<t_bd_vip_tag> list = Repository.t_bd_vip_tag.Select(o => o);
                foreach (var predicate in predicates)
                {
                    list = list.Where(predicate);
                }
                list = list.OrderBy(o => o.tag_id);
                IQueryable<VipLabelDTO> mList = list.Select(o => new VipLabelDTO()
                {
                    id = o.tag_id,
                    name = o.tag_name.Trim(),
                });
                return mList.ToList();
            }
        }

        /// <summary>  
        /// 查询会员标签  
        /// </summary>  
        /// <param name="query"></param>  
        /// <param name="pageIndex"></param>  
        /// <param name="pageSize"></param>  
        /// <param name="total"></param>  
        /// <param name="currentAreaNo"></param>  
        /// <param name="loginBranchNo"></param>  
        /// <param name="isAreaLogin"></param>  
        /// <returns></returns>  
        public List<VipLabelDTO> QueryVipLabels(String query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {

            List<Expression<Func<t_bd_vip_tag, bool>>> predicates = new List<Expression<Func<t_bd_vip_tag, bool>>>();
            // Blank text returns all tags page by page. Otherwise the tag id or the tag name must
            // contain the trimmed text.
            if (!String.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(e => e.tag_id.Contains(query.Trim()) || e.tag_name.Contains(query.Trim()));
            }

            // Paging and total come from Repository.Query as for types, and no ALL option is added
            // to tag results.
            IQueryable<t_bd_vip_tag> list = Repository.Query<t_bd_vip_tag, string>(predicates, e => e.tag_id, true, pageIndex, pageSize, out total);
            IQueryable<VipLabelDTO> mList = list.Select(e => new VipLabelDTO()
            {
                id = e.tag_id,
                name = e.tag_name.Trim(),
            });

            return mList.ToList();
        }
    }
}
