/*
 * Part of DMAppService that loads sheet detail rows and formats the master DTO returned after a
 * sheet is created or updated. GetDetails builds a repository query limited to the given sheet
 * numbers and hands it to GetDetailDTO for mapping. GetFooterDTO yields no footer rows. Both
 * master handlers copy fields from the saved master entity, then turn branch_no and vip_type into
 * readable "name[code]" lists joined by semicolons, looked up from the branch and VIP type tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public partial class DMAppService
    {
        public override List<DMDetailDTO> GetDetails(List<string> sheetNo)
        {
            // A null list throws, while an empty list simply matches no rows.
            if (sheetNo == null)
                throw new ArgumentNullException("sheetNo");

            List<DMDetailDTO> lstDetails = new List<DMDetailDTO>();

            IQueryable<t_dm_sheet_detail> innerQuery = GetInnerDetails(sheetNo);
            List<DMDetailDTO> detailDTOs = GetDetailDTO(innerQuery);
            // Whether GetDetailDTO returns null or an empty list, the caller gets a new empty
            // list, never null.
            if (detailDTOs != null && detailDTOs.Any())
            {
                lstDetails.AddRange(detailDTOs);
            }

            return lstDetails;
        }

        protected virtual IQueryable<t_dm_sheet_detail> GetInnerDetails(List<string> sheetNo)
        {
            List<Expression<Func<t_dm_sheet_detail, bool>>> filters = new List<Expression<Func<t_dm_sheet_detail, bool>>>();
            int count = 0;

            // Only detail rows whose sheet_no appears in the given list pass the filter.
            filters.Add(d => sheetNo.Contains(d.sheet_no));

            // Rows are ordered by sheet_no, and the total count written to the out parameter is
            // discarded.
            return Repository.Query<t_dm_sheet_detail, string>(filters, d => d.sheet_no, true, null, null, out count);
        }

        public override List<DMDetailDTO> GetFooterDTO(List<DMDetailDTO> details)
        {
            List<DMDetailDTO> lstResult = new List<DMDetailDTO>();

            // Always empty, whatever details are passed in.
            return lstResult;
        }


        protected override void DealNewReturnMasterDTO(DMMasterDTO mstDTO, t_dm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // vip_type is not copied here, so it keeps whatever value the DTO already holds.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_man = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;

            IQueryable<string> branchs = from b in Repository.t_dm_sheet_branch
                                         join bi in Repository.t_bd_branch_info on b.branch_no equals bi.branch_no
                                         where b.sheet_no == master.sheet_no
                                         select bi.branch_name.Trim() + "[" + bi.branch_no.Trim() + "]";

            // A branch named "Main " with code "01 " becomes "Main[01]", so two branches give
            // "Main[01];East[02]". If no rows match, the result is an empty string.
            mstDTO.branch_no = string.Join(";", branchs.ToList());

            // Any casing of "all" gets the fixed label. vip_type must be non-null at this point.
            if (mstDTO.vip_type.ToLower() == "all")
            {
                mstDTO.vip_type = "不做限制[ALL]";
            }
            else
            {
                // A value of "01,02" gives "Gold[01];Silver[02]". Codes with no matching type row
                // are dropped, and the split parts are not trimmed.
                string[] types = mstDTO.vip_type.Split(',');
                IQueryable<string> vipTypes = from v in Repository.t_rm_vip_type
                                              where types.Contains(v.type_id)
                                              select v.type_name.Trim() + "[" + v.type_id.Trim() + "]";

                mstDTO.vip_type = string.Join(";", vipTypes.ToList());
            }
        }

        protected override void DealUpdateReturnMasterDTO(DMMasterDTO mstDTO, t_dm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // vip_type is reset from the stored master before formatting, so the DTO never keeps a
            // value that was already formatted.
            mstDTO.vip_type = master.vip_type;
            mstDTO.memo = master.memo;
            mstDTO.time_stamp = master.time_stamp;

            IQueryable<string> branchs = from b in Repository.t_dm_sheet_branch
                                         join bi in Repository.t_bd_branch_info on b.branch_no equals bi.branch_no
                                         where b.sheet_no == master.sheet_no
                                         select bi.branch_name.Trim() + "[" + bi.branch_no.Trim() + "]";

            mstDTO.branch_no = string.Join(";", branchs.ToList());

            if (mstDTO.vip_type.ToLower() == "all")
            {
                mstDTO.vip_type = "不做限制[ALL]";
            }
            else
            {
                string[] types = mstDTO.vip_type.Split(',');
                IQueryable<string> vipTypes = from v in Repository.t_rm_vip_type
                                              where types.Contains(v.type_id)
                                              select v.type_name.Trim() + "[" + v.type_id.Trim() + "]";

                mstDTO.vip_type = string.Join(";", vipTypes.ToList());
            }
        }


    }
}
