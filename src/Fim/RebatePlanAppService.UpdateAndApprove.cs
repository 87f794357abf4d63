/*
 * Supplies the rebate plan service's hooks for updating and approving a plan. The two property
 * lists name the master and detail columns an update writes. Before an update is saved, the detail
 * object-type labels are turned into numeric codes and the base save then runs. Approval builds a
 * fresh master from the DTO, stamped as approved by the operator, and afterwards copies the stored
 * values back into the DTO that is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class RebatePlanAppService
    {

        /// <summary>
        /// Only the object and the three rate columns of a detail row are written on update; any
        /// other detail column keeps its stored value.
        /// </summary>
        protected override List<Expression<Func<t_rm_rebate_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_rm_rebate_detail, object>>>
            {
                e => e.obj_type,
                e => e.obj_no,
                e => e.bigReg_rate,
                e => e.reg_rate,
                e => e.branch_rate
            };
        }
        /// <summary>
        /// The master's approval fields are absent here, so an ordinary update leaves the confirm
        /// data untouched.
        /// </summary>
        protected override List<Expression<Func<t_rm_rebate_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_rm_rebate_master, object>>>
            {
                e => e.rebate_name,
                e => e.rebate_memo, 
                e => e.begin_date, 
                e => e.end_date,
                e => e.oper_id,
                e => e.oper_date
            };
        }

        protected override void BeforeUpdateSave(t_rm_rebate_master master, List<t_rm_rebate_detail> details, List<t_rm_rebate_detail> addedDetails, List<t_rm_rebate_detail> deletedDetails, List<t_rm_rebate_detail> updatedDetails, string operId, string branchNo)
        {
            // The label must be converted before the base save runs; a value that matches none of
            // the three labels, including a code already stored, is left as it is.
            foreach (var item in details)
            {
                if (item.obj_type == "商品")
                {
                    item.obj_type = "0";
                }
                else if (item.obj_type == "类别")
                {
                    item.obj_type = "1";
                }
                else if (item.obj_type == "品牌")
                {
                    item.obj_type = "2";
                }
               
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        protected override t_rm_rebate_master CreateApproveMaster(RebatePlanMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master instead of throwing.
            if (dto == null)
                return null;
            var master = new t_rm_rebate_master();
            master.rebate_no = dto.rebate_no;
            master.rebate_name = dto.rebate_name;
            master.rebate_memo = dto.rebate_memo;
            master.begin_date = dto.begin_date;
            master.time_stamp = dto.time_stamp;
           
            //定死为已经审批 计算金额不受影响
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            //结束日期加1天，包括全部天数
            master.end_date = dto.end_date.AddDays(1).AddSeconds(-1);
            master.branch_no = dto.branch_flag;
            return master;
        }

        protected override void DealApproveReturnMasterDTO(RebatePlanMasterDTO mstDTO, t_rm_rebate_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.rebate_no = master.rebate_no; 
            mstDTO.rebate_name = master.rebate_name;
            mstDTO.confirm_date = master.confirm_date;
            mstDTO.confirm_man = operId;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            
            mstDTO.print_num = master.print_num;
            mstDTO.branch_flag = master.branch_no;

            mstDTO.sheet_no = master.rebate_no;
            // FirstOrDefault leaves the name null when no operator has the confirming id.
            mstDTO.confirm_manName = Repository.t_sys_operator.Where(t => t.oper_id == master.confirm_man).Select(t => t.oper_name).FirstOrDefault();
        }

    }
}
