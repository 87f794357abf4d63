/*
 * Serves a communication-plan sheet. It looks up active members, lists talk templates and
 * marketing plans, and supplies the master and detail hooks the base service calls. The query
 * methods share one pattern: build a filtered IQueryable, set the out total from a count of every
 * match, apply 1-based paging only when both page arguments are given, then run the query with
 * ToList. The overrides create a new master row, fill operator names on the returned DTO, and load
 * detail rows by plan number through the repository's generic Query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class CommunicationPlanAppService
    {

        /// <summary>
        /// Hands the plan validator to the base service and sets up the grant service kept in
        /// _grantSrv.
        /// </summary>
        public CommunicationPlanAppService()
            : base(new ComPlanValidator())
        {
            this._grantSrv = new OperGrantService();
        }

        public List<CommunicationPlanDetailDTO> QueryVips(string clsNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            // Captured once so every row is tested against the same instant; a member matches only
            // if now falls inside the inclusive sav_start_date–sav_end_date window.
            DateTime now = DateTime.Now;

            IQueryable<t_rm_vip_info> vips = Repository.t_rm_vip_info
                .Where(e => e.sav_start_date <= now && e.sav_end_date >= now && e.card_status == "0");

            // Both arguments must be non-null, because Trim is called on them before any check; a
            // blank or whitespace-only value skips its filter.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // A substring match on any of the four fields selects the row, so "138" can match
                // a card number as well as a mobile number.
                vips = vips.Where(e => e.card_id.Contains(query.Trim()) || e.card_no.Contains(query.Trim()) || e.vip_name.Contains(query.Trim()) || e.mobile.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Exact match on card type after trimming, so " A1 " filters on "A1".
                vips = vips.Where(e => e.card_type.Equals(clsNo.Trim()));
            }

            // The two from clauses with the type_id test act as an inner join, so a member whose
            // card_type has no row in t_rm_vip_type is dropped here. Members with an empty sale_id
            // are also excluded.
            IQueryable<CommunicationPlanDetailDTO> data =
             from t in vips
             from vt in Repository.t_rm_vip_type
             where t.card_status == "0" && t.card_type == vt.type_id &&
                   !string.IsNullOrEmpty(t.sale_id)
             select new CommunicationPlanDetailDTO
             {
                 card_id = t.card_id,
                 card_no = t.card_no,
                 vip_name = t.vip_name,
                 vip_sex = t.vip_sex,
                 vip_typename = vt.type_name,
                 mobile = t.mobile,
                 oper_date = t.oper_date,
             };

            // Counted before paging, so total is the full match count, not the size of the
            // returned page.
            total = data.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                // The OrderBy on card_id is needed because Entity Framework will not Skip an
                // unordered query, and it keeps the pages stable.
                data = data.OrderBy(i => i.card_id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            List<CommunicationPlanDetailDTO> list = data.ToList();
            return list;
        }

        /// <summary>
        /// Lists talk templates with status "0", newest model_no first, optionally filtered by a
        /// substring of model_no, as anonymous objects.
        /// </summary>
        public List<object> QueryModelNoList(string query, int? pageIndex, int? pageSize, out int total)
        {

            var queryResult = from master in Repository.t_vip_gt_model
                              where master.status == "0"
                              orderby master.model_no descending
                              select new
                              {
                                  model_no = master.model_no,
                                  model_name = master.model_name,
                                  valid_days = master.valid_days,
                                  talk_content = master.talk_content
                              };
            if (!string.IsNullOrWhiteSpace(query))
            {
                // Only model_no is searched; the query text is trimmed, so " M01 " finds "M01".
                queryResult = queryResult.Where(u => u.model_no.Contains(query.Trim()));
            }

            total = queryResult.Count();
            if (pageIndex != null && pageSize != null)
            {
                // Uses the same 1-based arithmetic as QueryVips; the descending model_no order set
                // above is what the pages follow.
                queryResult = queryResult.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            List<Object> list = queryResult.ToList<Object>();

            return list;
        }

        /// <summary>
        /// Lists marketing plans of any approval state except NotApproved, most recently operated
        /// first, with an optional plan_no substring filter.
        /// </summary>
        public List<object> QueryMKNoList(string query, int? pageIndex, int? pageSize, out int total)
        {
            var queryResult = from master in Repository.t_vip_mk_plan_master
                              where master.approve_flag != ApproveFlag.NotApproved
                              orderby master.oper_date descending
                              select new
                              {
                                  plan_no = master.plan_no,
                                  plan_name=master.plan_name,
                                  approve_flag=master.approve_flag
                              };
            if (!string.IsNullOrWhiteSpace(query))
            {
                queryResult = queryResult.Where(u => u.plan_no.Contains(query.Trim()));
            }

            total = queryResult.Count();
            if (pageIndex != null && pageSize != null)
            {
                // Pages are taken after the oper_date ordering, so page 1 holds the latest plans.
                queryResult = queryResult.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            List<Object> list = queryResult.ToList<Object>();

            return list;
        }

        //获取该营销认知下会员
        public List<CommunicationPlanDetailDTO> GetMKVips(string mk_no)
        {
            List<CommunicationPlanDetailDTO> lstResult = new List<CommunicationPlanDetailDTO>();

            // Result columns are mapped to CommunicationPlanDetailDTO properties by name, which is
            // why type_name is aliased to vip_typename. The left join keeps members whose card
            // type has no row, with a null type name, unlike the inner join in QueryVips.
            string sql = @"select i.card_id,i.card_no,i.vip_name,t.[type_name] as vip_typename,i.vip_sex,i.mobile,i.oper_date 
                            from t_vip_mk_plan_vip v
                            inner join t_rm_vip_info i on v.card_id = i.card_id
                            left join t_rm_vip_type t on i.card_type = t.[type_id]
                            where v.plan_no=@plan_no and isnull(i.sale_id,'')<>'' ";
                        
            // A null plan number is sent as an empty string.
            var r = Repository.Database.SqlQuery<CommunicationPlanDetailDTO>(sql, new SqlParameter("@plan_no", mk_no ?? string.Empty));
            if (r.Any())
            {
                lstResult = r.ToList<CommunicationPlanDetailDTO>();
            }

            // An empty list, not null, comes back when the plan has no qualifying members.
            return lstResult;
        }
        
        #region 重写基类方法
        protected override CommunicationPlanDTO GetMasterDTO(t_vip_gt_plan_master master)
        {
            CommunicationPlanDTO mstDTO = new CommunicationPlanDTO();

            return mstDTO;
        }



        /// <summary>
        /// Returns null for a null dto. Otherwise it builds an unsaved master whose plan_no comes
        /// from SheetNoService with prefix "GT" for the branch, starting as NotApproved and stamped
        /// with the operator and current time.
        /// </summary>
        protected override t_vip_gt_plan_master CreateNewMaster(CommunicationPlanDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            
            t_vip_gt_plan_master masterOrg = new t_vip_gt_plan_master
            {
                plan_no = (new SheetNoService()).GetSheetNo("GT", branchNo),
                plan_name = dto.plan_name,
                model_no = dto.model_no,
                mk_no = dto.mk_no,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                talk_content = dto.talk_content,
                approve_flag = ApproveFlag.NotApproved,
                oper_man = operId,
                oper_date = DateTime.Now,
            };
            return masterOrg;
        }


        protected override void DealUpdateReturnMasterDTO(CommunicationPlanDTO mstDTO, t_vip_gt_plan_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Turns the stored operator id into a display name. When no operator row matches,
            // oper_manName is left as it was.
            var queryResultName = from a in Repository.t_sys_operator
                                  where a.oper_id == master.oper_man
                                  select a.oper_name;
            if (queryResultName.Any())
            {
                mstDTO.oper_manName = queryResultName.First();
            }

            // The confirmer's name is looked up only when the DTO already carries a confirm_man
            // value.
            if (!string.IsNullOrEmpty(mstDTO.confirm_man))
            {
                queryResultName = from a in Repository.t_sys_operator
                                  where a.oper_id == master.confirm_man
                                  select a.oper_name;
                if (queryResultName.Any())
                {
                    mstDTO.confirm_manName = queryResultName.First();
                }
            }
        }
        
        






        /// <summary>
        /// Loads the detail rows of several plans at once, passing null page arguments so no paging
        /// is applied, ordered by plan_no.
        /// </summary>
        protected override IQueryable<t_vip_gt_plan_detail> GetInnerDetails(List<string> sheetNo)
        {
            List<CommunicationPlanDetailDTO> details = new List<CommunicationPlanDetailDTO>();

            var lstWheres = new List<System.Linq.Expressions.Expression<Func<t_vip_gt_plan_detail, bool>>>();
            lstWheres.Add(d => sheetNo.Contains(d.plan_no));
            int total = 0;

            var r = Repository.Query<t_vip_gt_plan_detail, string>(lstWheres, d => d.plan_no, true, null, null, out total);

            return r;
        }

        protected override IQueryable<t_vip_gt_plan_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, out int total)
        {
            List<t_vip_gt_plan_detail> details = new List<t_vip_gt_plan_detail>();

            var lstWheres = new List<System.Linq.Expressions.Expression<Func<t_vip_gt_plan_detail, bool>>>();
            lstWheres.Add(d => d.plan_no == sheetNo);

            // Paged detail rows of one plan, ordered by flow_id; total receives the full row count
            // for that plan.
            var r = Repository.Query<t_vip_gt_plan_detail, decimal?>(lstWheres, d => d.flow_id, true, pageIndex, pageSize, out total);

            return r;
        }

        protected override IQueryable<t_vip_gt_plan_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            List<CommunicationPlanDetailDTO> details = new List<CommunicationPlanDetailDTO>();

            var lstWheres = new List<System.Linq.Expressions.Expression<Func<t_vip_gt_plan_detail, bool>>>();
            lstWheres.Add(d => d.plan_no == sheetNo);
            // SortExpression turns the caller's column name into the key selector, and asc sets
            // its direction, so the caller chooses the detail ordering.
            var exp = SortExpression(sort);

            var r = Repository.Query<t_vip_gt_plan_detail, object>(lstWheres, exp, asc, pageIndex, pageSize, out total);

            return r;
        }
        #endregion
    }
}
