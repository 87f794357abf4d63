/*
 * Supplies the conversion-sheet hooks that BaseSheetAppService calls. Detail DTOs become
 * t_rm_tend_vip_conver_detail rows stamped with the sheet number. Approval fills the returned
 * header DTO from the saved master and the approving operator, and AfterApprove then runs
 * pr_vip_tend_info_approve for that sheet. CCDetailsDTOComparer identifies detail rows by flow_id
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    ///     礼品积分转换
    /// </summary>
    public partial class CCAppService :
        BaseSheetAppService<CCMasterDTO, CCDetailDTO, CCOrderDTO, t_rm_tend_vip_conver_master,
            t_rm_tend_vip_conver_detail>
    {
        public CCAppService() : base(new CCValidator())
        {
        }

        /// <summary>
        ///     将单据表头转换成DTO
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override CCMasterDTO GetMasterDTO(t_rm_tend_vip_conver_master master)
        {
            return new CCMasterDTO
            {
            };
        }

        /// <summary>
        /// 创建单据详情信息
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_rm_tend_vip_conver_detail CreateDetail(string sheetNo, CCDetailDTO dto)
        {
            // sheet_no comes from the sheetNo argument rather than the DTO, so every row built for
            // one sheet carries the header's number; the other fields are copied one to one from
            // the DTO.
            var detail = new t_rm_tend_vip_conver_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                item_no = dto.item_no,
                old_qty = dto.old_qty,
                old_amt = dto.old_amt,
                num1 = dto.num1,
                real_qty = dto.real_qty,
                sale_price = dto.sale_price,
                comments = dto.comments,
                begin_date = dto.begin_date,
                end_date = dto.end_date
            };
            return detail;
        }
        protected override void DealApproveReturnMasterDTO(CCMasterDTO mstDTO, t_rm_tend_vip_conver_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            // work_date and time_stamp are read back from the master entity, while the confirm
            // fields name the operator passed in, so the caller gets the approver and the stored
            // values together.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// After approval the member's item counts (t_rm_tend_vip_info) take the sheet in.
        /// </summary>
        protected override bool AfterApprove(t_rm_tend_vip_conver_master master, List<t_rm_tend_vip_conver_detail> details,
            string operId, string branchNo, ref string err)
        {
            // The sheet number goes in as a SqlParameter, not as SQL text; the affected-row count
            // is not checked, so true is returned whenever the command does not throw, and err
            // stays unchanged.
            Repository.Database.ExecuteSqlCommand("EXEC pr_vip_tend_info_approve @sheet_no", new System.Data.SqlClient.SqlParameter("@sheet_no", master.sheet_no));
            return true;
        }

        /// <summary>
        /// 获取需要更新的会员属性
        /// </summary>
        /// <returns></returns>
        private List<Expression<Func<t_rm_vip_info, object>>> getVipUpdateProperties()
        {
            return new List<Expression<Func<t_rm_vip_info, object>>> {
                e=>e.modify_oper,
                e=>e.modify_date,
                e=>e.residual_amt,
                e=>e.consum_count,
                e=>e.consum_amt
            };
        }

    }

    /// <summary>
    ///     单据相同
    /// </summary>
    public class CCDetailsDTOComparer : IEqualityComparer<CCDetailDTO>
    {
        public bool Equals(CCDetailDTO x, CCDetailDTO y)
        {
            // Only flow_id decides equality, so two rows with the same flow_id but different items
            // count as one, for example under Distinct.
            var result = x.flow_id == y.flow_id;
            return result;
        }

        public int GetHashCode(CCDetailDTO obj)
        {
            // Hashing flow_id alone agrees with Equals, as hash-based collections need: rows that
            // are equal must give the same hash.
            return obj.flow_id.GetHashCode();
        }
    }
}
