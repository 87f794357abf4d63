using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Entity.Admin;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Application service for communication record sheets. The master is t_vip_ta_flow_master,
    /// keyed by sheet_no, and each detail row is one contact with a member. Validation goes through
    /// ComRegValidator.
    /// </summary>
    public class CommunicationRegistrationAppService : CommunicationAppService<CommunicationRegistrationDTO, CommunicationRegistrationDetailDTO,
        CommunicationRegistrationListDTO, t_vip_ta_flow_master, t_vip_ta_flow_detail>
    {
        private IOperGrantService _grantSrv = null;
        public CommunicationRegistrationAppService() : base(new Domain.Vip.Implement.ComRegValidator())
        {
            _grantSrv = new Domain.Admin.Implement.OperGrantService();
        }

        public List<object> QueryPlanNoList(string query, int? pageIndex, int? pageSize, out int total)
        {
            // Only plans with approve_flag "1" are listed, newest model_no first. Entity Framework
            // needs this ordering before Skip can run.
            var pq = Repository.t_vip_gt_plan_master.Where(master => master.approve_flag == "1").OrderByDescending(master => master.model_no).Select(master => new
            {
                plan_no = master.plan_no,
                plan_name = master.plan_name,
                approve_flag = master.approve_flag,
            });
            if (!string.IsNullOrWhiteSpace(query))
            {
                // The trimmed text matches as a substring of either the plan number or the plan
                // name.
                pq = pq.Where(u => u.plan_no.Contains(query.Trim()) || u.plan_name.Contains(query.Trim()));
            }
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex counts from 1. For example, pageSize 20 and pageIndex 3 skip 40 rows
                // and return rows 41 to 60. If either value is null, every row is returned.
                pq = pq.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            List<object> rows = pq.ToList<object>();
            total = rows.Count;
            return rows;
        }

        public List<CommunicationRegistrationDetailDTO> GetPlanVips(string plan_no, string saleId)
        {
            List<CommunicationRegistrationDetailDTO> rows = new List<CommunicationRegistrationDetailDTO>();
            // Inner joins drop plan rows whose plan master, model or member is missing. Left joins
            // keep members that have no type or branch. Only members whose own sale_id matches are
            // returned.
            string sql = @"select i.card_id,i.card_no,i.vip_name,t.[type_name] as vip_typename,i.vip_sex,i.mobile,bi.branch_name,i.oper_date,m.talk_type,v.talk_status 
                            from t_vip_gt_plan_detail v
                            inner join t_vip_gt_plan_master pm on pm.plan_no = v.plan_no
							inner join t_vip_gt_model m on m.model_no = pm.model_no
                            inner join t_rm_vip_info i on v.card_id = i.card_id
                            left join t_rm_vip_type t on i.card_type = t.[type_id]
                            left join t_bd_branch_info bi on i.branch_no = bi.branch_no
                            where v.plan_no=@p0 and i.sale_id=@p1";
            // A null argument becomes an empty string, so the positional parameters @p0 and @p1
            // always carry a value.
            var vdtos = this.Repository.Database.SqlQuery<CommunicationRegistrationDetailDTO>(sql, plan_no ?? string.Empty, saleId ?? string.Empty);
            // The caller always gets a list, which is empty when nothing matches.
            if (vdtos.Any())
            {
                rows = vdtos.ToList();
            }
            return rows;
        }


        protected override CommunicationRegistrationDTO GetMasterDTO(t_vip_ta_flow_master master)
        {
            return new CommunicationRegistrationDTO();
        }

        public override List<CommunicationRegistrationDetailDTO> GetFooterDTO(List<CommunicationRegistrationDetailDTO> details)
        {
            return new List<CommunicationRegistrationDetailDTO>();
        }

        protected override t_vip_ta_flow_master CreateNewMaster(CommunicationRegistrationDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            // The sheet number is drawn with the "TA" prefix for the branch, and every new sheet
            // starts unapproved.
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
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_manName = operName;
        }

        protected override void DealUpdateReturnMasterDTO(CommunicationRegistrationDTO mstDTO, t_vip_ta_flow_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            // The operator name is filled only when the operator id still exists. Otherwise the
            // DTO keeps whatever it already held.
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

        protected override t_vip_ta_flow_master CreateUpdateMaster(CommunicationRegistrationDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            // Saving an edit always resets the sheet to not approved. The creator and creation
            // time come from the DTO, not from the current operator.
            return new t_vip_ta_flow_master()
            {
                sheet_no = dto.sheet_no,
                sale_id = dto.sale_id,
                plan_no = dto.plan_no,
                approve_flag = ApproveFlag.NotApproved,
                oper_man = dto.oper_man,
                oper_date = dto.oper_date,
            };
        }

        protected override t_vip_ta_flow_detail CreateDetail(string sheetNo, CommunicationRegistrationDetailDTO dto)
        {
            return new t_vip_ta_flow_detail()
            {
                flow_id = dto.flow_id,
                sheet_no = sheetNo,
                card_id = dto.card_id,
                talk_date = dto.talk_date,
                talk_status = dto.talk_status,
                talk_type = dto.talk_type,
                talk_result = dto.talk_result,
            };
        }

        protected override t_vip_ta_flow_master CreateApproveMaster(CommunicationRegistrationDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            // The current operator and the current time become the confirmer. The original creator
            // and creation date are kept from the DTO.
            return new t_vip_ta_flow_master()
            {
                sheet_no = dto.sheet_no,
                sale_id = dto.sale_id,
                plan_no = dto.plan_no,
                approve_flag = ApproveFlag.Approved,
                oper_man = dto.oper_man,
                oper_date = dto.oper_date,
                confirm_man = operId,
                confirm_date = DateTime.Now,
            };
        }

        protected override void DealApproveReturnMasterDTO(CommunicationRegistrationDTO mstDTO, t_vip_ta_flow_master master, string operId, string operName,
            string branchNo, string branchName)
        {
            mstDTO.confirm_date = master.confirm_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;

            mstDTO.isApproved = true;
        }

        /// <summary>
        /// There are no extra checks, so approval always goes ahead.
        /// </summary>
        protected override bool BeforeApprove(t_vip_ta_flow_master master, List<t_vip_ta_flow_detail> details, string operId, string branchNo,
            ref string err)
        {
            return true;
        }

        public override string KeyFieldName
        {
            get
            {
                return "sheet_no";
            }
        }

        protected override IQueryable<t_vip_ta_flow_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>> whereLambdas =
                new List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>>();
            whereLambdas.Add(d => d.sheet_no == sheetNo);
            // Details of one sheet, ordered by flow_id in ascending order and paged.
            return this.Repository.Query<t_vip_ta_flow_detail, decimal?>(whereLambdas, d => d.flow_id, true, pageIndex, pageSize, out total);
        }

        protected override IQueryable<t_vip_ta_flow_detail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>> whereLambdas =
                new List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>>();
            whereLambdas.Add(d => d.sheet_no == sheetNo);
            var lambda = SortExpression(sort);
            return this.Repository.Query<t_vip_ta_flow_detail, object>(whereLambdas, lambda, asc, pageIndex, pageSize, out total);
        }

        /// <summary>
        /// Details of all listed sheets, unpaged and ordered by sheet_no.
        /// </summary>
        protected override IQueryable<t_vip_ta_flow_detail> GetInnerDetails(List<string> sheetNo)
        {
            List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>> whereLambdas =
                new List<System.Linq.Expressions.Expression<Func<t_vip_ta_flow_detail, bool>>>();
            int total = 0;
            whereLambdas.Add(d => sheetNo.Contains(d.sheet_no));
            return this.Repository.Query<t_vip_ta_flow_detail, string>(whereLambdas, d => d.sheet_no, true, null, null, out total);
        }
    }
}
