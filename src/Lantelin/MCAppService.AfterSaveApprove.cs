/*
 * Hooks the save and approve steps of an MC sheet (a master plus detail lines). After a new sheet
 * is saved, any detail items flagged as bundles are expanded by the dbo.pr_dm_combitem procedure.
 * When the Open_Auto_Process setting is "1", automatic processing runs next, and then the base
 * save logic. Before approval, detail lines with zero real quantity are removed and the sheet is
 * saved again, and the stored sheet amount may be required to be non-zero. The approved master is
 * built from the DTO, and only the approval fields are listed for update; a branch filter also
 * limits which branches can be queried.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MCAppService
    {
        /// <summary>
        /// 捆绑商品（临时出入库）转换成成分商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        private bool CombineStaToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details,ref string msg)
        {
            // The item numbers are matched against t_bd_item_info with Contains, which becomes an
            // IN list in the query. If there are no details, the list is empty and the method
            // returns true without doing anything.
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            var getCombItemNos = from i in Repository.t_bd_item_info
                                 where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                                 select i.item_no;
            List<string> canCombItems = getCombItemNos.ToList();
            if (canCombItems != null && canCombItems.Count>0)//商品存在至少一个捆绑商品需要转换
            {
                //记录正确转换成成分商品的捆绑商品
                string combitems =string.Join(",",canCombItems.ToArray());
                //提示信息
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", combitems);

                // The procedure gets the trimmed sheet number and an empty temporary sheet number.
                SqlParameter[] parameters = {
			                        new SqlParameter("@sheet_no", SqlDbType.VarChar,20),
									new SqlParameter("@tempsheet_no", SqlDbType.VarChar,20)};

                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                try
                {
                   // The return value is not read; success means only that no exception was
                   // thrown.
                   int result = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", parameters);
                    //保持正确的出入库商品，转换捆绑商品时间戳不变
                    var sheet = this.Repository.t_ms_sheet_master.AsNoTracking().FirstOrDefault(e=>e.sheet_no== master.sheet_no);
                    if(sheet!=null)
                    {
                        // Copying the stored time_stamp onto the in-memory master keeps it in step
                        // with the row the procedure rewrote, so later steps use the current
                        // stamp.
                        master.time_stamp = sheet.time_stamp;
                    }
                }
                catch (Exception ex)
                { 
                    // The notice set above is replaced by the error text, which is also logged;
                    // returning false makes AfterNewSave stop.
                    msg = string.Format("捆绑商品转换出库商品时出错了：{0}。", ex.Message);
                    Logger.Error(msg);
                    return false;
                }
                return true;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// The steps run in order: bundle conversion, then optional auto processing, then the base
        /// hook. The first failure returns false with err set. On success, err may still hold the
        /// bundle-conversion notice.
        /// </summary>
        protected override bool AfterNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process","0")=="1")//开启自动加工
            {
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }
        protected override bool AfterUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, List<t_ms_sheet_detail> addedDetails, List<t_ms_sheet_detail> deletedDetails, List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Adds no logic of its own on update.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        protected override t_ms_sheet_master CreateApproveMaster(MCMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null master, so the caller has nothing to approve.
            if (dto == null)
                return null;
            t_ms_sheet_master mst = new t_ms_sheet_master();
            mst.sheet_no = dto.sheet_no;
            mst.branch_no = dto.branch_no;
            mst.order_man = dto.order_man;
            mst.memo = dto.memo;
            mst.bom_branch_no = dto.bom_branch_no;
            mst.trans_flag = string.Empty;
            // trans_no and db_no are fixed literals here; they are not taken from the DTO.
            mst.trans_no = "MC";
            mst.db_no = "+";
            mst.oper_date = dto.oper_date;
            mst.oper_id = dto.oper_id;
            mst.time_stamp = dto.time_stamp;
            mst.branch_flag = string.Empty;
            //以下为审核部分
            mst.confirm_man = operId;
            // The approval time is local server time at the moment the master is built.
            mst.work_date = DateTime.Now;
            mst.approve_flag = Domain.Core.ApproveFlag.Approved;
            //end


            //////desp:增加合成加工商品编码
            mst.comb_item_no = dto.bom_item_no;
            mst.com_item_qty = dto.Com_item_qty;
            mst.price = dto.price;
            return mst;
        }


        /// <summary>
        /// Only these three columns make up the approval update; other values set in
        /// CreateApproveMaster are not in this list.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, object>>> propertyList = new List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, object>>>();
            /////这里的赋值 最终通过表达式树 动态为model赋值
            propertyList.Add(e => e.approve_flag);
            propertyList.Add(e => e.confirm_man);
            propertyList.Add(e => e.work_date);
            return propertyList;
        }

        protected override bool BeforeApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            //删除实际商品数量为0的明细数据
            try
            {
                // Lines are removed from the caller's list itself. For example, with three lines
                // where one has real_qty 0, that line is dropped, the two left are validated, and
                // the sheet is saved again with the dropped line passed as a change.
                var findDetail = details.Where(x => x.real_qty == 0).ToList();
                if (findDetail != null && findDetail.Count > 0)
                {
                    foreach (var x in findDetail)
                    {
                        details.Remove(x);
                    }
                    // If every line had zero quantity, nothing is left to approve, so approval
                    // fails before any save.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, findDetail, ref err))
                    {
                        return false;
                    }
                    if (!base.SaveUpdate(master, details, null, findDetail, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                //单据是否保存过金额
                decimal orderamt = 0;
                string sheetno = master.sheet_no.Trim();
                string sqlstr = "select sheet_amt from t_ms_sheet_master where sheet_no = @sheet_no";
                var parameters = new[] { new SqlParameter("@sheet_no", sheetno) };
                // The amount is read from the database, not from the in-memory master, so an
                // amount that was never saved counts as zero.
                var query = Repository.Database.SqlQuery<decimal?>(sqlstr, parameters);
                List<decimal?> lstSet = query.ToList();
                // No matching row gives 0; otherwise the first value is converted by
                // SIConverter.TryDec.
                orderamt = lstSet.Count > 0 ? (SIConverter.TryDec(lstSet[0])) : 0;
                // The zero-amount check applies only when oo_orderAmt_notzero is "1".
                bool visble = base.sysSetSrv.GetSystemValByVarId("oo_orderAmt_notzero", "0") == "1"; //金额不为零
                if (visble)
                {
                    if (orderamt == 0)
                    {
                        err = "单据金额为0，请先保存后再审核!";
                        return false;
                    }
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception from removal, validation, saving or the query becomes err, and
                // approval returns false.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds no logic of its own after approval.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> wheres = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // A missing loginBranchNo key gives an empty string, which is not "0000" and so takes
            // the own-branch filter.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // In area mode, branches must be in class areaNo and have branch_header "0000".
                wheres.Add(e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    //只读取自身分店
                    wheres.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
                else
                {
                    // When the login is "0000", the filter keeps branches whose branch_header is
                    // "0000".
                    wheres.Add(e => e.branch_header == "0000");
                }
            }
            return wheres;
        }
    }
}
