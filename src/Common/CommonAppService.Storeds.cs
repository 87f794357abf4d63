/*
 * Supplies lookup queries for stored-value packages, their category codes and completion-plan
 * items, all read through Repository. QueryStoreds collects filter expressions, lets
 * Repository.Query filter, sort by server_no and set the total, then left-joins branch records to
 * add branch names. The other two methods map base-code and plan-item rows into id/name pairs.
 * QueryCompleteItems also reads the shared TradeVersions value to decide which plan items are
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {

        #region 储值类型
        /// <summary>
        /// 查询门店储值套餐
        /// </summary>
        /// <param name="query">门店编号或名称</param>
        /// <param name="clsNo">所属门店</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">条数</param>
        /// <param name="total">总条数</param>
        /// <returns>返回门店储值类型套餐集合</returns>
        public List<StoredOrderDTO> QueryStoreds(string query, string clsNo, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_rm_vip_storedinfo, bool>>> pars = new List<Expression<Func<t_rm_vip_storedinfo, bool>>>();
            // query is trimmed before the emptiness check, so a null query throws
            // NullReferenceException, while a whitespace-only query adds no filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Matches the trimmed text as a substring of either the package number or the
                // package name.
                pars.Add(e => e.server_no.Contains(query.Trim()) || e.server_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(clsNo))
            {
                // clsNo is matched by substring against server_id, not branch_no.
                pars.Add(e => e.server_id.Contains(clsNo.Trim()));
            }

            // total is set here by Repository.Query, before the branch join, so it reflects the
            // filtered packages.
            IQueryable<t_rm_vip_storedinfo> items = Repository.Query<t_rm_vip_storedinfo, string>(pars, e => e.server_no, true, pageIndex, pageSize, out total);

            // The left join keeps packages whose branch_no has no row in t_bd_branch_info instead
            // of dropping them.
            var list = from e in items
                       join i in Repository.t_bd_branch_info on e.branch_no equals i.branch_no into temp
                       from i in temp.DefaultIfEmpty()
                       select new StoredOrderDTO
                       {
                           server_id = e.server_id,
                           server_no = e.server_no,
                           server_name = e.server_name,
                           branch_no = e.branch_no,
                           consum_amt = e.consum_amt,
                           consum_count = e.consum_count,
                           stop_flag = e.stop_flag,
                           valid_days = e.valid_days,
                           stored_flag = e.stored_flag,
                           branch_name = i.branch_name
                       };

            return list.ToList();
        }

        /// <summary>
        /// 查询门店储值套餐类型
        /// </summary>
        public List<BaseCodeDTO> QueryStoredTypes()
        {
            // Only checks that an active base-code type "JC" exists; its own id and name are never
            // returned.
            var types = Repository.t_bd_basecode_type.Where(c => c.use_flag == "1" && c.type_no == "JC").Select(e => new BaseCodeDTO()
            {
                id = e.type_no,
                name = e.type_name
            });

            // With no active "JC" type the result is empty; otherwise all "JC" codes are returned,
            // with no use_flag filter on the codes themselves.
            if (!types.Any()) return new List<BaseCodeDTO>();

            var codes = Repository.t_bd_base_code.Where(c => c.type_no == "JC")
                .Select(e => new BaseCodeDTO()
                {
                    id = e.code_id,
                    name = e.code_name
                });

            return codes.ToList();
        }
        #endregion

        #region 完成项目
        /// <summary>
        /// 完成项目设置项
        /// </summary>
        public List<BaseCodeDTO> QueryCompleteItems(string keyword, int? pageIndex, int? pageSize, out int total)
        {
            var items = new List<BaseCodeDTO>();

            var limitItems = new List<string>() { "0006", "0005", "0004" };

            IQueryable<t_vip_ws_plan_items> cmpilist = Repository.t_vip_ws_plan_items.Select(c => c);
            
            // Unless TradeVersions is exactly "2", projects 0004, 0005 and 0006 are hidden; with
            // "2", every project is listed.
            if (!"2".Equals(TradeVersions))
            {
                cmpilist = cmpilist.Where(c=>!limitItems.Contains(c.project_no));

            }
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                var kw = keyword.Trim();
                // kw is trimmed once and matched as a substring of the project number or the
                // project name.
                cmpilist = cmpilist.Where(c => c.project_no.Contains(kw) || c.project_name.Contains(kw));
            }
            items = cmpilist.Select(s => new BaseCodeDTO
            {
                id = s.project_no,
                name = s.project_name
            }).ToList();

            // total is simply the size of the full matching list, because this query applies no
            // paging.
            total = items.Count;

            return items;
        }

        
        #endregion

    }
}
