/*
 * Supplies the save and approval hooks that the base sheet service overrides for the "RO" sheet
 * type. Two methods list the master and detail columns to update. Both after-save hooks first run
 * a bundle conversion that calls a stored procedure. On approval, one method builds a partial
 * master entity, another names the columns that approval writes, and a third copies the approved
 * values back into the returned DTO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        /// <summary>
        /// 变化时修改的主表的列
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<Entity.t_pm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Each expression selects one master column. Per the summary, these are the columns
            // written when the master changes; columns not listed are not in this set.
            var props = new List<Expression<Func<Entity.t_pm_sheet_master, object>>>();

            props.Add(e => e.branch_no);
            props.Add(e => e.memo);
            props.Add(e => e.modified_date);
            props.Add(e => e.modified_id);
            props.Add(e => e.order_man);
            props.Add(e => e.sheet_amt);
            props.Add(e => e.supcust_no);
            props.Add(e => e.pay_date);
            props.Add(e => e.work_date);
            props.Add(e => e.sheet_amt);
            props.Add(e => e.voucher_no);
            props.Add(e => e.sale_way);

            return props;
        }

        /// <summary>
        /// 变化时修改的明细的列
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<Entity.t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Each expression selects one detail column. Per the summary, these are the detail
            // columns written when a row changes.
            var props = new List<Expression<Func<Entity.t_pm_sheet_detail, object>>>();
            props.Add(e=>e.item_no);
            props.Add(e => e.large_qty);
            props.Add(e => e.memo);
            props.Add(e => e.order_qty);
            props.Add(e => e.orgi_price);
            props.Add(e => e.produce_date);
            props.Add(e => e.real_qty);
            props.Add(e => e.row_id);
            props.Add(e => e.sale_price);
            props.Add(e => e.send_qty);
            props.Add(e => e.sheet_no);
            props.Add(e => e.sub_amt);
            props.Add(e => e.tax);
            props.Add(e => e.valid_price);
            props.Add(e => e.valid_date);
            props.Add(e => e.produce_date);
            props.Add(e => e.item_barcode);

            return props;
        }

        /// <summary>
        /// 新增之后的后续处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="err">返回错误信息</param>
        /// <returns></returns>
        protected override bool AfterNewSave(Entity.t_pm_sheet_master master, List<Entity.t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // CombineStaToComponent returns true on every path, so the base post-save step runs
            // unless the conversion throws. A false return would skip the base step.
            if (!CombineStaToComponent(master, details, ref err))
                return false;
            return base.AfterNewSave(master, details, operId, branchNo, ref err);

        }

        protected override bool AfterUpdateSave(Entity.t_pm_sheet_master master, List<Entity.t_pm_sheet_detail> details, List<Entity.t_pm_sheet_detail> addedDetails, List<Entity.t_pm_sheet_detail> deletedDetails, List<Entity.t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // This is the same conversion as after a new save. It uses the full detail list, not
            // only the added or updated rows.
            if (!CombineStaToComponent(master, details, ref err))
                return false;
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 如果是捆绑商品，需要调用pr_pm_combitem进行转存
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        private bool CombineStaToComponent(Entity.t_pm_sheet_master master, List<Entity.t_pm_sheet_detail> details, ref string err)
        {
            // An empty detail list yields no matches, so the method returns true without calling
            // the procedure.
            List<string> itemNos = details.Select(e => e.item_no).ToList();

            // Only items flagged with combine_sta "1" are treated as bundles. The query runs when
            // ToList is called.
            var queryItem = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var hasCombines = queryItem.ToList();
            if (hasCombines != null && hasCombines.Count > 0)
            {
                
                string s = "";
                // This builds a comma list, for example "A,B," for items A and B. Trim(',') then
                // turns it into "A,B" for the message.
                foreach(var itemNo in hasCombines)
                {
                    s += itemNo + ",";
                }
                if (!string.IsNullOrEmpty(s))
                {
                    // err is set to a notice even though the method reports success. It is then
                    // passed by ref into the base hook, which receives it as is.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品出库!", s.Trim(','));
                }
                SqlParameter[] parameters = {
                  
                  new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                   
                };
                // The procedure receives only the trimmed sheet number, declared as VarChar(20).
                // It is called from the after-save hooks, once the sheet has been stored.
                parameters[0].Value = master.sheet_no.Trim();
                int ret = Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", parameters);
               
                return true;
            }
            else
                return true;
        }

        protected override Entity.t_pm_sheet_master CreateApproveMaster(ROMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO produces a null entity.
            if (dto == null)
                return null;
            // Only identity, approval and concurrency fields are filled. time_stamp comes from the
            // DTO, confirm_man is the operator, and work_date is the approval moment.
            var entity = new Entity.t_pm_sheet_master();
            entity.sheet_no = dto.sheet_no;
            entity.branch_no = dto.branch_no;
            entity.voucher_no = dto.voucher_no;
            entity.supcust_no = dto.sup_no;
            entity.pay_date = dto.pay_date;
            entity.order_man = dto.order_man;
            entity.time_stamp = dto.time_stamp;
            entity.confirm_man = operId;
            entity.work_date = DateTime.Now;
            entity.approve_flag = ApproveFlag.Approved;
            // The sheet type is fixed to "RO" whatever the DTO holds.
            entity.trans_no = "RO";

            return entity;
        }

        /// <summary>
        /// 处理审核返回的主表DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void DealApproveReturnMasterDTO(ROMasterDTO mstDTO, Entity.t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // work_date and time_stamp come from the approved master, so the caller sees the
            // values set during approval.
            mstDTO.work_date = master.work_date;

            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        protected override List<Expression<Func<Entity.t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            var props = new List<Expression<Func<Entity.t_pm_sheet_master, object>>>();

            // Approval writes only these three columns. They match the approval fields that
            // CreateApproveMaster sets, apart from time_stamp.
            props.Add(e => e.approve_flag);
            props.Add(e => e.confirm_man);

            props.Add(e => e.work_date);

            return props;
        }
    }
}
