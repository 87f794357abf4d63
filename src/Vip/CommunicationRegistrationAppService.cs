/*
 * Records communication with VIP members against a plan as a sheet: one t_vip_ta_flow_master
 * master row and t_vip_ta_flow_detail rows, driven by the generic CommunicationAppService base
 * through the overrides here. GetPlanVips pulls the members assigned to a plan for one
 * salesperson, together with card, type, branch and talk data, to seed detail rows. Saving builds
 * an unapproved master, and approving builds an approved master stamped with the operator and
 * current time. DealApproveReturnMasterDTO then copies that stamp back onto the DTO sent to the
 * caller. Detail rows always take the sheet number passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class CommunicationRegistrationAppService : CommunicationAppService<CommunicationRegistrationDTO, CommunicationRegistrationDetailDTO, CommunicationRegistrationListDTO, t_vip_ta_flow_master, t_vip_ta_flow_detail>
    {
        


        /// <summary>
        /// Joins the plan's detail rows to plan master, model (for talk_type), VIP info, VIP type
        /// and branch, and keeps only members whose sale_id matches saleId.
        /// </summary>
        public List<CommunicationRegistrationDetailDTO> GetPlanVips(string plan_no, string saleId)
        {
            List<CommunicationRegistrationDetailDTO> vipList = new List<CommunicationRegistrationDetailDTO>();
            var sql = @"select i.card_id,i.card_no,i.vip_name,t.[type_name] as vip_typename,i.vip_sex,i.mobile,bi.branch_name,i.oper_date,m.talk_type,v.talk_status 
                            from t_vip_gt_plan_detail v
                            inner join t_vip_gt_plan_master pm on pm.plan_no = v.plan_no
							inner join t_vip_gt_model m on m.model_no = pm.model_no
                            inner join t_rm_vip_info i on v.card_id = i.card_id
                            left join t_rm_vip_type t on i.card_type = t.[type_id]
                            left join t_bd_branch_info bi on i.branch_no = bi.branch_no
                            where v.plan_no=@plan_no and i.sale_id=@sale_id";
            // Raw SQL with bound parameters; a null plan_no or saleId becomes an empty string, so
            // it matches only rows whose column is empty instead of skipping the filter.
            var vipQuery = this.Repository.Database.SqlQuery<CommunicationRegistrationDetailDTO>(sql,
                new SqlParameter("@plan_no", plan_no ?? string.Empty),
                new SqlParameter("@sale_id", saleId ?? string.Empty));
            // When no rows match, the caller receives the empty list created above, never null.
            if (vipQuery.Any())
            {
                vipList = vipQuery.ToList();
            }
            return vipList;
        }
        /// <summary>
        /// Returns a fresh empty DTO, so no values from the master entity are copied onto it.
        /// </summary>
        protected override CommunicationRegistrationDTO GetMasterDTO(t_vip_ta_flow_master master)
        {
            return new CommunicationRegistrationDTO();
        }

        /// <summary>
        /// Returns an empty list, so these sheets produce no footer or summary rows whatever
        /// details are passed.
        /// </summary>
        public override List<CommunicationRegistrationDetailDTO> GetFooterDTO(List<CommunicationRegistrationDetailDTO> details)
        {
            return new List<CommunicationRegistrationDetailDTO>();
        }



        /// <summary>
        /// Used for save: a null DTO yields null, otherwise the master is always reset to
        /// NotApproved and carries no confirmation fields.
        /// </summary>
        protected override t_vip_ta_flow_master CreateUpdateMaster(CommunicationRegistrationDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            var master = new t_vip_ta_flow_master
            {
                sheet_no = dto.sheet_no,
                sale_id = dto.sale_id,
                plan_no = dto.plan_no,
                approve_flag = ApproveFlag.NotApproved,
                oper_man = dto.oper_man,
                oper_date = dto.oper_date
            };
            return master;
        }

        /// <summary>
        /// The sheetNo argument wins over dto.sheet_no, which keeps every detail tied to the master
        /// being saved.
        /// </summary>
        protected override t_vip_ta_flow_detail CreateDetail(string sheetNo, CommunicationRegistrationDetailDTO dto)
        {
            var detail = new t_vip_ta_flow_detail
            {
                flow_id = dto.flow_id,
                sheet_no = sheetNo,
                card_id = dto.card_id,
                talk_date = dto.talk_date,
                talk_status = dto.talk_status,
                talk_type = dto.talk_type,
                talk_result = dto.talk_result
            };
            return detail;
        }

        /// <summary>
        /// Same fields as the update master, but marked Approved, with confirm_man set to the
        /// acting operId and confirm_date taken from the server clock at this call.
        /// </summary>
        protected override t_vip_ta_flow_master CreateApproveMaster(CommunicationRegistrationDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            var master = new t_vip_ta_flow_master
            {
                sheet_no = dto.sheet_no,
                sale_id = dto.sale_id,
                plan_no = dto.plan_no,
                approve_flag = ApproveFlag.Approved,
                oper_man = dto.oper_man,
                oper_date = dto.oper_date,
                confirm_man = operId,
                confirm_date = DateTime.Now
            };
            return master;
        }

        /// <summary>
        /// Takes confirm_date from the approved master rather than calling DateTime.Now again, so
        /// the returned DTO shows the same timestamp that was written to the entity.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(CommunicationRegistrationDTO mstDTO, t_vip_ta_flow_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.confirm_date = master.confirm_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.isApproved = true;
        }


        #region properties

        /// <summary>
        /// Tells the generic base which column identifies a master record.
        /// </summary>
        public override string KeyFieldName
        {
            get
            {
                return "sheet_no";
            }
        }
        #endregion properties
    }


    public partial class CommunicationRegistrationListDTO
    {
    }

    public class CommunicationRegistrationDTO : CommunicationMasterDTO
    {
        public string sheet_no { get; set; }
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string plan_no { get; set; }
        /// <summary>
        /// Master identity is the sheet number, which matches KeyFieldName.
        /// </summary>
        public override string primary_key
        {
            get
            {
                return sheet_no;
            }
        }

    }

    public class CommunicationRegistrationDetailDTO : CommunicationDetailDTO
    {
        public string sheet_no { get; set; }
        public string card_id { get; set; }
        /// <summary>
        /// talk_date uses the YMD converter, a different converter from oper_date's full date-time
        /// converter below.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? talk_date { get; set; }
        public string talk_status { get; set; }
        public string talk_type { get; set; }
        public string talk_result { get; set; }

        /// <summary>
        /// These display fields are filled by the GetPlanVips query; CreateDetail does not copy
        /// them into the entity.
        /// </summary>
        public string card_no { get; set; }
        public string vip_name { get; set; }
        public string vip_sex { get; set; }
        public string vip_typename { get; set; }
        public string mobile { get; set; }
        public string vip_add { get; set; }
        /// <summary>
        /// Non-nullable, unlike talk_date.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date { get; set; }
        public string branch_name { get; set; }
    }
}
