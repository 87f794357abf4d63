/*
 * Adds the MB sheet's save and approve hooks to MBAppService. After a new sheet is saved, a stored
 * procedure converts items flagged combine_sta "1" into component items, and the master's
 * time_stamp is refreshed from the database. When Open_Auto_Process is "1", AutoProcessToComponent
 * runs next. On approval, detail lines with a real_qty of exactly zero are deleted and re-saved,
 * and the sheet amount stored in the database is checked. A branch filter for list queries is also
 * provided, built from the area or the login branch.
 */
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Infrastructure;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Linq.Expressions;

    public partial class MBAppService
    {
        /// <summary>
        /// Finds which detail item_no values are flagged combine_sta "1" in t_bd_item_info. If any
        /// are, it sets msg to a notice listing them and runs dbo.pr_dm_combitem for the sheet. The
        /// query is deferred until ToList, so itemNos is sent as one filter.
        /// </summary>
        private bool CombineStaToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {
            //选中商品是否有【捆绑信息】
            var itemNos = details.Select(e => e.item_no).ToList();
            var result = Repository.t_bd_item_info
                .Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no))
                .Select(i=>i.item_no);
            var items = result.ToList();            
            if (items != null && items.Count > 0)
            {
                // For example, items A1 and B2 are joined into "A1,B2" inside the message.
                string item = string.Join(",", items.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", item);
                //run sp
                SqlParameter[] param = new SqlParameter[2] { 
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20)
                };
                param[0].Value = master.sheet_no.Trim();
                // Only @sheet_no carries a value, trimmed from the master; @tempsheet_no is sent
                // as an empty string.
                param[1].Value = string.Empty;

                Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", param);
                //reload data
                var msMaster = Repository.t_ms_sheet_master.AsNoTracking().FirstOrDefault(e => e.sheet_no == master.sheet_no);
                if (msMaster != null)
                {
                    master.time_stamp = msMaster.time_stamp;
                }                
                // Both paths return true, so a failure in the procedure reaches the caller only as
                // an exception.
                return true;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Steps run in this order: bundle conversion, then auto processing when system value
        /// Open_Auto_Process is "1" (default "0"), then the base hook. err may still hold the
        /// bundle notice written by CombineStaToComponent.
        /// </summary>
        protected override bool AfterNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {            
            if (CombineStaToComponent(master, details, ref err))
            {
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
                {
                    if (!AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }
                return base.AfterNewSave(master, details, operId, branchNo, ref err);
            }
            else
            {
                return false;
            }
           
        }
        protected override bool AfterUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, List<t_ms_sheet_detail> addedDetails, List<t_ms_sheet_detail> deletedDetails, List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        /// <summary>
        /// Details are written before the master. Any exception in either step is caught, and its
        /// message comes back in err with a false result.
        /// </summary>
        protected override bool SaveNew(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null)
                {
                    if (details.Count > 0)
                    {
                        // When the database has pr_insert_ms_sheet_detail, all details go in one
                        // call as a table-valued parameter of type im_sheet_detail. Otherwise they
                        // are added and saved through the repository. Only the ten columns copied
                        // below reach the procedure.
                        bool bl = GetExistProc("pr_insert_ms_sheet_detail");     //是否存在存储过程  
                        if (bl == false)
                        {
                            Repository.Add<t_ms_sheet_detail>(details);
                            Repository.Save();
                        }
                        else
                        {
                            DataTable dtDetail = GetNewDetailTable();
                            foreach (var dm in details)
                            {
                                DataRow row = dtDetail.NewRow();
                                row["sheet_no"] = dm.sheet_no;
                                row["item_no"] = dm.item_no;
                                row["order_qty"] = dm.order_qty;
                                row["real_qty"] = dm.real_qty;
                                row["large_qty"] = dm.large_qty;
                                row["orgi_price"] = dm.orgi_price;
                                row["valid_price"] = dm.valid_price;
                                row["sub_amt"] = dm.sub_amt;
                                row["sale_price"] = dm.sale_price;
                                row["tax"] = dm.tax;
                                dtDetail.Rows.Add(row);
                            }

                            SqlParameter[] procParams = new SqlParameter[1]
                            {
                                new SqlParameter("@detail", SqlDbType.Structured){ Value = dtDetail, TypeName="im_sheet_detail"}
                            };
                            Repository.Database.ExecuteSqlCommand("pr_insert_ms_sheet_detail @detail", procParams);
                        }
                    }
                }
                // The master is added and saved only after the detail insert has finished without
                // an exception.
                Repository.Add<t_ms_sheet_master>(master);

                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds a new master from the DTO carrying the approval values, or returns null for a
        /// null dto. trans_no is fixed to "MB" and db_no to "+".
        /// </summary>
        protected override t_ms_sheet_master CreateApproveMaster(MBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            else
            {
                t_ms_sheet_master m = new t_ms_sheet_master();
                m.sheet_no = dto.sheet_no;
                m.branch_no = dto.branch_no;//取得表单主档中的branch_no，不是用户的branch_no
                m.order_man = dto.order_man;
                m.memo = dto.memo;
                m.bom_branch_no = dto.bom_branch_no;
                m.trans_flag = "";
                m.trans_no = "MB";
                m.db_no = "+";

                m.oper_date = dto.oper_date;
                m.oper_id = dto.oper_id;
                m.time_stamp = dto.time_stamp;
                m.branch_flag = "";
                // The approver is the operator passed in, while oper_id stays the sheet's original
                // operator.
                m.confirm_man = operId;
                // work_date is the local server time at the moment of approval.
                m.work_date = DateTime.Now;
                m.approve_flag = ApproveFlag.Approved;
                return m;
            }
        }
        /// <summary>
        /// Of the fields set in CreateApproveMaster, only approve_flag, confirm_man and work_date
        /// are named here as the properties approval modifies.
        /// </summary>
        protected override List<Expression<Func<t_ms_sheet_master, object>>> GetMasterApproveProperties()
        {
            var modifiedProps = new List<Expression<Func<t_ms_sheet_master, object>>>();
            modifiedProps.Add(e => e.approve_flag);
            modifiedProps.Add(e => e.confirm_man);
            modifiedProps.Add(e => e.work_date);
            return modifiedProps;
        }
        protected override bool BeforeApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {            
            try
            {
                // Only lines whose real_qty is exactly 0 are removed; null quantities are kept.
                // For example, with lines of 5, 0 and null, the 0 line is dropped and two lines
                // remain.
                var delDetails = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();
                if (delDetails != null && delDetails.Count > 0)
                {
                    foreach (var dm in delDetails)
                    {
                        details.Remove(dm);
                    }
                    // If every line had zero quantity, approval stops and asks for quantities to
                    // be entered.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    else if (!SheetValidator.ValidateBeforeUpdateSave(master, details,null,null, delDetails, ref err, null))
                    {
                        return false;
                    }
                    // The removed lines are persisted as deletions through base.SaveUpdate before
                    // the amount is checked, so the stored sheet_amt reflects only the remaining
                    // lines.
                    if (!base.SaveUpdate(master, details, null, delDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    
                    }

                }
                
                // The amount is read from the database rather than from the in-memory master; a
                // missing row counts as 0.
                decimal? sheet_amt = 0;
                string pkid = master.sheet_no.Trim();
                string sql = "select sheet_amt from t_ms_sheet_master where sheet_no = @sheet_no";
                var result = Repository.Database.SqlQuery<decimal?>(sql,new SqlParameter("@sheet_no",pkid)).ToList();
                sheet_amt = result.Count > 0 ? SIConverter.TryDec(result[0]) : 0;
                // When system value oo_orderAmt_notzero is "1", a stored amount of zero blocks
                // approval and asks for the sheet to be saved first.
                bool check_amt = sysSetSrv.GetSystemValByVarId("oo_orderAmt_notzero", "0", true) == "1";
                if (check_amt)
                {
                    if (sheet_amt == 0)
                    {
                        err = "单据金额为0，请先保存后再审核!";
                        return false;
                    }
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);

            }
            catch (Exception ex)
            {
                // Any exception during the checks or the re-save is returned as err with false
                // instead of being thrown.
                err = ex.Message;
                return false;
            }   
        }
        protected override bool AfterApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        #region 序时簿查询部门的条件
        /// <summary>
        /// 创建Branch根据Id的Where条件表达式
        /// </summary>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // Adds one filter to the base list. With isArea set and a non-blank areaNo, it keeps
            // branches of that class whose branch_header is "0000". Otherwise a login branch other
            // than "0000" limits results to its own prefix, while "0000" keeps branches headed by
            // "0000".
            var result = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            //登录部门
            string loginBranchNo = (string)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                result.Add(e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // For example, login branch "0012" matches branch_no "00120003", since the
                    // first four characters are compared.
                    result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
                else
                {
                    result.Add(e => e.branch_header == "0000");
                }
            }
            return result;
        }
        #endregion        
    }
}
