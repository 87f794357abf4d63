/*
 * Adds the processing-sheet steps to the base service's save and approve pipeline by overriding
 * its hooks. After a new sheet is stored, bundle items on its lines are expanded into component
 * items by a stored procedure. When the system setting Open_Auto_Process is "1", auto-processed
 * items are expanded the same way, and only then does the base post-save logic run. New sheets are
 * written details first, either through the repository or as one table-valued parameter, and then
 * the master. Approval builds a fresh master from the DTO, drops zero-quantity lines and resaves
 * the sheet, checks the stored sheet amount, and writes approval data back into the DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 加工生产
    /// </summary>
    public partial class MIAppService
    {
        /// <summary>
        /// 自加工的商品出库前转换成成份商品
        /// </summary>
        /// <param name="master">master</param>
        /// <param name="details">details</param>
        /// <returns>bool</returns>
        private bool AutoProcessToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {
            // Item numbers are taken from the in-memory lines, so the check covers exactly what is
            // being saved; a repeated item number does not change the result of the Contains
            // filter.
            var itemNos = details.Select(e => e.item_no).ToList();
            // Only items flagged with combine_sta "P" trigger the conversion; the Contains call
            // becomes an IN list in the generated SQL.
            var items = Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no).ToList();
            if (items != null && items.Count > 0)
            {
                // For matches A1 and B2 the message lists them as "A1,B2".
                var itemStr = string.Join(",", items.ToArray());
                // msg is set even though the method succeeds, so the caller receives this notice
                // through err.
                msg = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!", itemStr);
                SqlParameter[] parmers = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20)
                };
                parmers[0].Value = master.sheet_no.Trim();
                parmers[1].Value = string.Empty;
                // The procedure is given only the sheet number, so it works on rows already stored
                // under that number; this is why it runs after the save.
                var count = Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", parmers);
                return true;
            }
            return true;
        }


        /// <summary>
        ///  捆绑商品出库前转换成成份商品
        /// </summary>
        /// <param name="master">master</param>
        /// <param name="details">details</param>
        /// <returns>bool</returns>
        private bool CombineStaToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            // combine_sta "1" marks bundle items, as distinct from "P", which the auto-process
            // step handles.
            var items = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no).ToList();
            if (items != null && items.Count > 0)
            {
                var itemStr = string.Join(",", items.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", itemStr);
                SqlParameter[] parmers = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20)
                };
                parmers[0].Value = master.sheet_no.Trim();
                parmers[1].Value = string.Empty;
                // The procedure reads and changes stored rows of this sheet by sheet number, so
                // the lines must already be saved.
                var count = Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", parmers);

                // The master row is reread without tracking, and its time_stamp is copied onto the
                // in-memory master, so later steps that use master.time_stamp see the stored value
                // after the procedure ran.
                var m = Repository.t_ms_sheet_master.AsNoTracking().FirstOrDefault(e => e.sheet_no == master.sheet_no);
                if (m != null)
                {
                    master.time_stamp = m.time_stamp;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// 保存入库成功后的处理工作（如保存库存等）
        /// </summary>
        /// <param name="master">主单对象</param>
        /// <param name="details">明单对象</param>
        /// <returns>bool</returns>
        protected override bool AfterNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Bundles are expanded first. Auto-processing runs only when the setting is "1", and
            // the default "0" applies when the setting is absent. Any false result skips the base
            // post-save step and fails the save.
            if (CombineStaToComponent(master, details, ref err))
            {
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
                {
                    if (AutoProcessToComponent(master, details, ref err))
                    {
                        return base.AfterNewSave(master, details, operId, branchNo, ref err);
                    }
                    return false;
                }
                return base.AfterNewSave(master, details, operId, branchNo, ref err);
            }
            return false;
        }

        /// <summary>
        /// 按顺序保存某些表时，自定义保存表的个数
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, List<t_ms_sheet_detail> addedDetails, List<t_ms_sheet_detail> deletedDetails, List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Adds no behaviour; it only passes through to the base implementation.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }


        /// <summary>
        /// Stores the lines before the master. Any exception is caught, its message goes back in
        /// err, and the method returns false instead of throwing.
        /// </summary>
        protected override bool SaveNew(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null && details.Count > 0)
                {
                    // If the stored procedure exists, all lines are inserted in one call; if it
                    // does not, the repository adds them through the entity model.
                    var isExist = GetExistProc("pr_insert_ms_sheet_detail");
                    if (!isExist)
                    {
                        this.Repository.Add(details);
                        this.Repository.Save();
                    }
                    else
                    {
                        // Each row fills 13 of the table's 21 columns; the other columns stay
                        // DBNull.
                        var table = GetNewDetailTable();
                        foreach (var dtl in details)
                        {
                            DataRow row = table.NewRow();
                            row["sheet_no"] = dtl.sheet_no;
                            row["item_no"] = dtl.item_no;
                            row["order_qty"] = dtl.order_qty;
                            row["real_qty"] = dtl.real_qty;
                            row["large_qty"] = dtl.large_qty;
                            row["orgi_price"] = dtl.orgi_price;
                            row["valid_price"] = dtl.valid_price;
                            row["sub_amt"] = dtl.sub_amt;
                            row["sale_price"] = dtl.sale_price;
                            row["tax"] = dtl.tax;
                            row["memo"] = dtl.memo;
                            row["produce_date"] = dtl.produce_date;
                            row["row_id"] = dtl.row_id;
                            table.Rows.Add(row);
                        }
                        // A Structured parameter has to name the server-side table type,
                        // im_sheet_detail, that the procedure accepts.
                        SqlParameter[] parmers = new SqlParameter[]
                            {
                                new SqlParameter("@detail", SqlDbType.Structured){ Value = table, TypeName = "im_sheet_detail"}
                            };
                        Repository.Database.ExecuteSqlCommand("pr_insert_ms_sheet_detail @detail", parmers);
                    }
                }
                // The master is added and saved only after the detail insert has returned without
                // an exception.
                this.Repository.Add(master);
                this.Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Table-valued parameters bind by column position, so this order is what lines the columns
        /// up with the table type. Columns added by name alone are typed as string, so each value
        /// assigned to a row is stored as a string.
        /// </summary>
        private DataTable GetNewDetailTable()
        {
            var table = new DataTable
            {
                Columns =
		        {
				    "sheet_no",
				    "item_no",
				    "order_qty",
				    "real_qty",
                    "large_qty",
                    "orgi_price",
                    "valid_price",
                    "sub_amt",
                    "sale_price",
                    "tax",
                    "valid_date",
                    "other1",
                    "other2",
                    "other3",
                    "num1",
                    "num2",
                    "num3",
                    "memo",
                    "produce_date",
				    "row_id",
                    "item_barcode"
			    }
            };
            return table;
        }

        /// <summary>
        /// 根据DTO填充新的实体类以便重新保存实体类到数据库执行审核操作
        /// </summary>
        /// <param name="dto">主单DTO</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">门店编号</param>
        /// <returns>新的实体类</returns>
        protected override t_ms_sheet_master CreateApproveMaster(MIMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO produces a null master and not an exception.
            if (dto == null) return null;
            var master = new t_ms_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.bom_branch_no = dto.bom_branch_no;
            // These fields get fixed values instead of DTO values, so every approved master
            // carries the same trans_no and db_no.
            master.trans_flag = "";
            master.trans_no = "MI";
            master.db_no = "+";
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.branch_flag = "";
            master.confirm_man = operId;
            // The approval time is taken from the local clock of the application server, not from
            // the database.
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            // The DTO's bom_item_no fills the master's comb_item_no.
            master.comb_item_no = dto.bom_item_no;
            master.com_item_qty = dto.com_item_qty;
            master.price = dto.price;
            return master;
        }
        /// <summary>
        /// 填充审核返回的DTO
        /// </summary>
        /// <param name="mstDTO">dto</param>
        /// <param name="master">主单实体类</param>
        /// <param name="operId">操作员</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="branchName">门店名称</param>
        protected override void DealApproveReturnMasterDTO(MIMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Work date and time stamp come from the master, so the caller sees the values of the
            // saved record and not what it originally sent.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        /// <summary>
        /// 审核时需要重新装载字段来判断是否已审核/被别人审核
        /// </summary>
        /// <returns>属性表达式列表</returns>
        protected override List<Expression<Func<t_ms_sheet_master, object>>> GetMasterApproveProperties()
        {
            // These three fields are reloaded before approval, which lets the check detect a sheet
            // that has already been approved or was approved by someone else.
            var properties = new List<Expression<Func<t_ms_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            return properties;
        }


        /// <summary>
        /// 加工单审核前
        /// </summary>
        /// <param name="master">主单数据</param>
        /// <param name="details">明细数据</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="err">错误</param>
        /// <returns>bool</returns>
        protected override bool BeforeApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Lines with real_qty 0 are removed before approval. For example, with three lines
                // where one has real_qty 0, two remain and the removed line is passed as deleted.
                var delDetails = details.Where(x => x.real_qty == 0).ToList();
                if (delDetails != null && delDetails.Count > 0)
                {
                    foreach (var dlt in delDetails)
                    {
                        details.Remove(dlt);
                    }
                    // If every line had quantity zero, approval stops, because the sheet would
                    // have no lines left.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The trimmed sheet is validated and saved through the base SaveUpdate with
                    // the removed lines as deletions, so the stored sheet matches what is
                    // approved.
                    if (SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delDetails, ref err))
                    {
                        if (!base.SaveUpdate(master, details, null, delDetails, null, operId, branchNo, ref err))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                decimal? amt = 0;
                string sheet_no = master.sheet_no.Trim();
                string selCmd = "select sheet_amt from t_ms_sheet_master where sheet_no = @sheet_no";
                // sheet_amt is read from the database and not from the master object, so the check
                // uses the stored value after any resave above.
                var result = Repository.Database.SqlQuery<decimal?>(selCmd, new System.Data.SqlClient.SqlParameter("@sheet_no", sheet_no)).ToList();
                // If no row is found the amount is 0, and a stored null passes through
                // SIConverter.TryDec.
                amt = result.Count > 0 ? SIConverter.TryDec(result[0]) : 0;

                // The zero-amount check applies only when oo_orderAmt_notzero is "1"; it is off by
                // default.
                bool orderAmtNotZero = sysSetSrv.GetSystemValByVarId("oo_orderAmt_notzero", "0") == "1";
                if (orderAmtNotZero == true)
                {
                    if (amt == 0)
                    {
                        err = "单据金额为0，请先保存后再审核!";
                        return false;
                    }
                }

                // The base checks run only after the zero-line and amount rules pass.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the resave, is turned into an error message
                // and a false return.
                err = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Passes straight through to the base approval follow-up.
        /// </summary>
        protected override bool AfterApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
    }
}
