/*
 * Serves communication registration sheets: a lookup of approved plan numbers, and the overrides
 * of base-class hooks for creating a sheet master, filling returned DTOs, approving, and loading
 * details. A new master gets a generated sheet number and starts as NotApproved. Returned DTOs are
 * filled with operator names read from t_sys_operator. Details are read from t_vip_ta_flow_detail
 * by sheet number through the repository's Query helper, with optional paging.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class CommunicationRegistrationAppService

    {
        private IOperGrantService _grantSrv = null;
        /// <summary>
        /// Hands a ComRegValidator to the base constructor and builds the operator grant service
        /// held in _grantSrv.
        /// </summary>
        public CommunicationRegistrationAppService() : base(new Domain.Vip.Implement.ComRegValidator())
        {
            _grantSrv = new Domain.Admin.Implement.OperGrantService();
        }

        /// <summary>
        /// Returns one page of plans whose approve_flag is "1", highest model_no first, as
        /// anonymous objects with plan_no, plan_name and approve_flag; total is the full matching
        /// count, not the page size.
        /// </summary>
        public List<object> QueryPlanNoList(string query, int? pageIndex, int? pageSize, out int total)
        {
            var pq = Repository.t_vip_gt_plan_master.Where(master => master.approve_flag == "1").OrderByDescending(master => master.model_no).Select(master => new
            {
                plan_no = master.plan_no,
                plan_name = master.plan_name,
                approve_flag = master.approve_flag,
            });
            if (!string.IsNullOrWhiteSpace(query))
            {
                // The search text is trimmed and matched as a substring of either plan_no or
                // plan_name, so " abc " finds plans containing "abc".
                pq = pq.Where(u => u.plan_no.Contains(query.Trim()) || u.plan_name.Contains(query.Trim()));
            }
            // Counted before paging so total covers every match; with 45 matches and pageSize 10,
            // total is 45 while a page holds at most 10 rows.
            total = pq.Count();
            // Paging needs both values, and if either is null all matches are returned; pageIndex
            // counts from 1, so pageIndex 3 with pageSize 10 skips 20 rows and takes 10.
            if (pageIndex != null && pageSize != null)
            {
                pq = pq.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            List<object> rows = pq.ToList<object>();
            return rows;
        }





        protected override t_vip_ta_flow_master CreateNewMaster(CommunicationRegistrationDTO dto, string operId, string branchNo)
        {
            // A null DTO yields no master rather than an exception.
            if (dto == null)
                return null;
            // The new master gets a sheet number from SheetNoService for "TA" and the given
            // branch, is stamped with the operator and the local time, and starts as NotApproved.
            return new t_vip_ta_flow_master()
            {
                sheet_no = new Domain.Common.Implement.SheetNoService().GetSheetNo("TA", branchNo),
                sale_id = dto.sale_id,
                plan_no = dto.plan_no,
                approve_flag = ApproveFlag.NotApproved,
                oper_man = operId,
                oper_date = DateTime.Now,
            };
        }

        protected override void DealNewReturnMasterDTO(CommunicationRegistrationDTO mstDTO, t_vip_ta_flow_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            // Copies the generated sheet number back so the caller learns which sheet was created.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_manName = operName;
        }

        protected override void DealUpdateReturnMasterDTO(CommunicationRegistrationDTO mstDTO, t_vip_ta_flow_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            // Looks up the master's operator; if no t_sys_operator row matches, oper_manName keeps
            // whatever value it already had.
            var opers = this.Repository.t_sys_operator.Where(a => a.oper_id == master.oper_man);
            if (opers.Any())
            {
                mstDTO.oper_manName = opers.Select(x => x.oper_name).First();
            }
            if (!string.IsNullOrEmpty(mstDTO.confirm_man))
            {
                opers = this.Repository.t_sys_operator.Where(a => a.oper_id == master.confirm_man);
                if (opers.Any())
                {
                    mstDTO.confirm_manName = opers.Select(x => x.oper_name).First();
                }
            }
        }





        protected override bool BeforeApprove(t_vip_ta_flow_master master, List<t_vip_ta_flow_detail> details, string operId, string branchNo,
            ref string err)
        {
            // No pre-approval check is made: approval is never blocked here and err is left
            // untouched.
            return true;
        }


        protected override IQueryable<t_vip_ta_flow_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>> whereLambdas =
                new List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>>();
            whereLambdas.Add(d => d.sheet_no == sheetNo);
            // Reads the details of one sheet sorted ascending by flow_id, paged by the repository
            // when both paging values are given; total is set by Query.
            return this.Repository.Query<t_vip_ta_flow_detail, decimal?>(whereLambdas, d => d.flow_id, true, pageIndex, pageSize, out total);
        }

        protected override IQueryable<t_vip_ta_flow_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>> whereLambdas =
                new List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>>();
            whereLambdas.Add(d => d.sheet_no == sheetNo);
            // The sort column comes from SortExpression, and asc chooses the direction.
            var lambda = SortExpression(sort);
            return this.Repository.Query<t_vip_ta_flow_detail, object>(whereLambdas, lambda, asc, pageIndex, pageSize, out total);
        }

        protected override IQueryable<t_vip_ta_flow_detail> GetInnerDetails(List<string> sheetNo)
        {
            List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>> whereLambdas =
                new List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>>();
            int total = 0;
            whereLambdas.Add(d => sheetNo.Contains(d.sheet_no));
            // Loads the details of all listed sheets in one query, ordered by sheet_no and
            // unpaged; the count output is discarded.
            return this.Repository.Query<t_vip_ta_flow_detail, string>(whereLambdas, d => d.sheet_no, true, null, null, out total);
        }
    }
}
