/*
 * Builds sheet master entities from an SSMasterDTO for the update and approve steps of "SS"
 * sheets. Each step also returns lists of property selectors for the master or detail columns that
 * go with the entity built for that step. Two public helpers look up which items on a sheet carry
 * combine_sta "1" or "P". For those sheets they set err to a message naming the items and run a
 * stored procedure on the sheet number.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService
    {
         
        /// <summary>
        /// Maps the edited DTO onto a new master entity: cust_no becomes supcust_no and sale_man
        /// becomes order_man. branch_no comes from the DTO, while branch_flag takes the operator's
        /// branchNo parameter. modified_id and modified_date record the current operator and local
        /// time, and approve_flag is reset to NotApproved.
        /// </summary>
        protected override t_wm_sheet_master CreateUpdateMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            t_wm_sheet_master mst = new t_wm_sheet_master(); 
            mst.sheet_no = dto.sheet_no;
            mst.branch_no = dto.branch_no; 
            mst.branch_flag = branchNo;
            mst.memo = dto.memo;
            mst.supcust_no = dto.cust_no;
            mst.valid_date = dto.valid_date;
            mst.time_stamp = dto.time_stamp;
            mst.modified_id = operId;
            mst.modified_date = DateTime.Now;
            mst.approve_flag = ApproveFlag.NotApproved;
            mst.order_man = dto.sale_man;
            mst.discount = dto.discount;
            mst.car_id = dto.car_id;
            //单据类型
            mst.trans_no = "SS";
            return mst;
        }


        /// <summary>
        /// Selectors for master columns in the update step. approve_flag, branch_flag, time_stamp
        /// and trans_no are set by CreateUpdateMaster but do not appear in this list.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var uppro = new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>>();
            uppro.Add(e => e.branch_no);
            uppro.Add(e => e.memo);

            uppro.Add(e => e.modified_date);
            uppro.Add(e => e.modified_id);

            uppro.Add(e => e.order_man);
            uppro.Add(e => e.sheet_amt);

            uppro.Add(e => e.supcust_no);
            uppro.Add(e => e.valid_date);
            uppro.Add(e => e.car_id);
            uppro.Add(e => e.discount);
            return uppro;
        }


         

        /// <summary>
        /// Selectors for detail columns in the update step: quantities, prices, amounts and tax,
        /// plus row_id and sheet_no.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var uppro = new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_detail, object>>>();
            uppro.Add(e => e.item_no);
            uppro.Add(e => e.large_qty);

            uppro.Add(e => e.memo);

            uppro.Add(e => e.order_qty);
            uppro.Add(e => e.orgi_price);
            uppro.Add(e => e.num1);
            uppro.Add(e => e.valid_price);
            uppro.Add(e => e.real_qty);
            uppro.Add(e => e.row_id);
            uppro.Add(e => e.sale_price);
            uppro.Add(e => e.send_qty);
            uppro.Add(e => e.sheet_no);
            uppro.Add(e => e.sub_amt);
            uppro.Add(e => e.tax);

            return uppro;
        }

        /// <summary>
        /// Passes every argument straight to the base implementation, so any message the base
        /// writes into err reaches the caller unchanged.
        /// </summary>
        protected override bool AfterUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        /// <summary>
        /// 组合商品转成成分商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool CombineStaToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            //提取出当前单据的商品编号
            var itemNos = details.Select(e => e.item_no).ToList();
            //是捆绑商品
            var combineItemNos = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no).ToList();
            // Runs only when at least one item on the sheet has combine_sta "1". If details is
            // empty, itemNos is empty, the query matches nothing and no procedure runs. The method
            // returns true on every path and changes err only when a match is found.
            if (combineItemNos != null && combineItemNos.Count > 0)
            {
                // Example: matches A1 and B2 build "A1,B2,", and Trim(',') later turns this into
                // "A1,B2".
                String reItemNos = "";
                foreach (var itemNo in combineItemNos)
                {
                    reItemNos += itemNo + ",";
                }
                // reItemNos is never empty here, because each match appends at least a comma.
                if (!string.IsNullOrEmpty(reItemNos))
                {
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品出库!", reItemNos.Trim(','));
                }
                //转换成成分商品
                var paraArray = new SqlParameter[]{
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20), 
					new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)};
                // Trim is called on master.sheet_no, so the master must have a non-null sheet
                // number. Both parameters are declared as VarChar of length 20.
                paraArray[0].Value = master.sheet_no.Trim();
                paraArray[1].Value = "";

                // Both values go to the procedure as bound parameters rather than text joined into
                // the SQL. The row count returned is stored in ret, and the method's result does
                // not depend on it.
                var ret = Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no,@tempsheet_no", paraArray);

            }
            return true;
        }

        /// <summary>
        /// 自动加工商品转成成分商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool AutoProcessToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            //提取出当前单据的商品编号
            var itemNos = details.Select(e => e.item_no).ToList();
            //是自动加工商品
            var combineItemNos = Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no).ToList();
            // Same flow as CombineStaToComponent, but it selects items whose combine_sta is "P"
            // and calls a different procedure.
            if (combineItemNos != null && combineItemNos.Count > 0)
            {
                String reItemNos = "";
                foreach (var itemNo in combineItemNos)
                {
                    reItemNos += itemNo + ",";
                }
                if (!string.IsNullOrEmpty(reItemNos))
                {
                    // Example: a single match P9 gives the message with "[P9]" and no trailing
                    // comma.
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品出库!", reItemNos.Trim(','));
                }
                //转换成成分商品
                var paraArray = new SqlParameter[]{
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20), 
					new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)};
                // Trim requires a non-null sheet_no here as well.
                paraArray[0].Value = master.sheet_no.Trim();
                paraArray[1].Value = "";

                var ret = Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_autoprocess_combitem @sheet_no,@tempsheet_no", paraArray);
            }
            return true;
        }

        /// <summary>
        /// A null DTO yields null and no entity is built. Otherwise the entity records the
        /// approving operator in confirm_man and the current local time in work_date, and sets
        /// approve_flag to Approved. oper_id is taken from the DTO, not from the approving
        /// operator.
        /// </summary>
        protected override t_wm_sheet_master CreateApproveMaster(SSMasterDTO dto, string operId, string  branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_wm_sheet_master mst = new t_wm_sheet_master();
            mst.sheet_no = dto.sheet_no;
            mst.branch_no = dto .branch_no;
            mst.supcust_no = dto.cust_no;
            mst.valid_date = dto.valid_date;
            mst.order_man = dto.sale_man;
            mst.car_id = dto.car_id;
            mst.time_stamp = dto.time_stamp;
            mst.oper_id = dto.oper_id;
            mst.confirm_man = operId;
            mst.work_date = DateTime.Now;
            mst.approve_flag = ApproveFlag.Approved;
            mst.trans_no = "SS";
            return mst;
        }

        /// <summary>
        /// Copies the approval outcome back onto the DTO. confirm_man comes from the operId
        /// parameter, which equals master.confirm_man when the master was built by
        /// CreateApproveMaster.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string  operId, string operName, string branchNo, string  branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man =  operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Only these three approval columns are listed. Other fields that CreateApproveMaster
        /// sets, such as supcust_no, order_man and car_id, are not in this list.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>> GetMasterApproveProperties()
        {
            var uppro = new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>>();
            uppro.Add(e => e.approve_flag);
            uppro.Add(e => e.confirm_man);
            uppro.Add(e => e.work_date);

            return uppro;
        }
    }
}
