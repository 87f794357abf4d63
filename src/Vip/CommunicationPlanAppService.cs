/*
 * Concrete sheet service for communication plans. It maps CommunicationPlanDTO and its detail DTO
 * to the t_vip_gt_plan_master and t_vip_gt_plan_detail entities, and supplies plan_no as the key
 * column for the base delete statements. Each master builder copies the same plan fields from the
 * DTO and differs only in the approval and stamp fields it sets. From one DTO that gives a
 * not-approved master for updates, an approved one with confirmer data for approval, and one with
 * stop fields for stopping. After the base class commits, results flow back into the caller's DTO
 * through the return-DTO overrides.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class CommunicationPlanAppService : CommunicationAppService<CommunicationPlanDTO, CommunicationPlanDetailDTO, CommunicationPlanListDTO, t_vip_gt_plan_master, t_vip_gt_plan_detail>
    {
        private IOperGrantService _grantSrv;


        #region abstract impl


        /// <summary>
        /// Returns a new empty list whatever details are given, so this sheet shows no footer rows.
        /// </summary>
        public override List<CommunicationPlanDetailDTO> GetFooterDTO(List<CommunicationPlanDetailDTO> details)
        {
            List<CommunicationPlanDetailDTO> footerDTO = new List<CommunicationPlanDetailDTO>();
            return footerDTO;

        }


        /// <summary>
        /// Copies the saved master's plan fields back onto the caller's DTO after a new save
        /// commits; the operator name comes from the argument, not the entity.
        /// </summary>
        protected override void DealNewReturnMasterDTO(CommunicationPlanDTO mstDTO, t_vip_gt_plan_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.plan_no = master.plan_no;
            mstDTO.plan_name = master.plan_name;
            mstDTO.model_no = master.model_no;
            mstDTO.mk_no = master.mk_no;
            mstDTO.begin_date = master.begin_date;
            mstDTO.end_date = master.end_date;
            mstDTO.finish_date = master.finish_date;
            mstDTO.talk_content = master.talk_content;

            mstDTO.oper_manName = operName;
        }

        /// <summary>
        /// Builds a detached master from the DTO for SaveSheet's update path; every master built
        /// here carries ApproveFlag.NotApproved, and the operator fields come from the DTO rather
        /// than operId.
        /// </summary>
        protected override t_vip_gt_plan_master CreateUpdateMaster(CommunicationPlanDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_vip_gt_plan_master result = new t_vip_gt_plan_master()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                model_no = dto.model_no,
                mk_no = dto.mk_no,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                talk_content = dto.talk_content,

                approve_flag = ApproveFlag.NotApproved,
                oper_man = dto.oper_man,
                oper_date = dto.oper_date
            };
            return result;
        }

        /// <summary>
        /// plan_no comes from the sheetNo argument (the master's primary_key in the base
        /// workflows), not from the DTO, so each detail is tied to the master being saved.
        /// </summary>
        protected override t_vip_gt_plan_detail CreateDetail(string sheetNo, CommunicationPlanDetailDTO dto)
        {
            t_vip_gt_plan_detail result = new t_vip_gt_plan_detail()
            {
                flow_id = dto.flow_id,
                plan_no = sheetNo,
                card_id = dto.card_id,
                talk_status = dto.talk_status,
            };
            return result;
        }

        /// <summary>
        /// Same plan fields as the update builder, but marked Approved, with confirm_man set to the
        /// approving operator and confirm_date to the local current time;
        /// DealApproveReturnMasterDTO later copies that date onto the DTO.
        /// </summary>
        protected override t_vip_gt_plan_master CreateApproveMaster(CommunicationPlanDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_vip_gt_plan_master result = new t_vip_gt_plan_master()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                model_no = dto.model_no,
                mk_no = dto.mk_no,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                talk_content = dto.talk_content,

                approve_flag = ApproveFlag.Approved,
                oper_man = dto.oper_man,
                oper_date = dto.oper_date,
                confirm_man = operId,
                confirm_date = DateTime.Now
            };
            return result;
        }

        protected override string GetDeleteDetailSql(string sheetNo)
        {
            // Deletes details through a subquery on the master table instead of a direct key
            // match. The sheet number is embedded as a literal with single quotes doubled, so P'01
            // becomes 'P''01'. DeleteSheet runs this before deleting the master, so the subquery
            // still finds the master row.
            string result = string.Format("DELETE t_vip_gt_plan_detail WHERE t_vip_gt_plan_detail.plan_no IN (SELECT plan_no FROM t_vip_gt_plan_master WHERE {0}='{1}')", KeyFieldName, (sheetNo ?? string.Empty).Replace("'", "''"));
 
            return result;
        }

        protected override void DealApproveReturnMasterDTO(CommunicationPlanDTO mstDTO, t_vip_gt_plan_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The confirm date comes from the master built in CreateApproveMaster, and the
            // confirmer id and name come from the arguments. isApproved is set outright because
            // the base ApproveSheet calls this only after its commit.
            mstDTO.confirm_date = master.confirm_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.isApproved = true;
        }

        protected override bool BeforeApprove(t_vip_gt_plan_master master, List<t_vip_gt_plan_detail> details, string operId, string branchNo, ref string err)
        {
            return true;
        }


        /// <summary>子类覆盖 从DTO到实体类的转换 此处为母单专用的转换 </summary>
        protected override t_vip_gt_plan_master CreateStopMaster(CommunicationPlanDTO dto, string operId, string branchNo)
        {
            // Keeps the confirmer data from the DTO and adds stop_man with the local current time.
            // approve_flag is fixed to "2", the same value DealNewReturnMasterDTOForAduit maps to
            // isAuditing true.
            if (dto == null) return null;
            t_vip_gt_plan_master result = new t_vip_gt_plan_master()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                model_no = dto.model_no,
                mk_no = dto.mk_no,
                begin_date = dto.begin_date,
                end_date = dto.end_date,
                talk_content = dto.talk_content,



                //单据已审核通过 中止状态的单据
                approve_flag = "2",
                oper_man = dto.oper_man,
                oper_date = dto.oper_date,
                confirm_man = dto.confirm_man,
                confirm_date = dto.confirm_date,
                stop_man = operId,
                stop_date = DateTime.Now
            };
            return result;
        }

        #endregion
        public override string KeyFieldName
        {
            // Column used by the base master delete statement and by this class's detail delete
            // subquery.
            get { return "plan_no"; }
        }
    }
}
