/*
 * Overrides the save and approve steps of the sheet pipeline for t_ms_sheet_master and its
 * t_ms_sheet_detail lines. After a new sheet is saved, bundled items are handed to a stored
 * procedure, optional auto-processing runs, and then the base steps run. SaveNew writes the
 * details first, either through the repository or through a table-valued procedure when one
 * exists, and then adds the master. Before approval, zero-quantity lines are stripped and saved as
 * deletions, and the stored sheet amount may be checked against a system setting. The approval
 * master is built from the DTO, and branch lookups get extra filters based on area or login
 * branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Linq.Expressions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoOutAppService



    {

        /// <summary>
        /// Finds detail items whose item info has combine_sta "1", runs pr_dm_combitem on the sheet
        /// when any exist, and puts a notice naming them into msg; every path returns true, so the
        /// caller never stops here and msg is only set when bundled items are found.
        /// </summary>
        private bool CombineStaToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {

            #region 捆绑商品转换成成分商品出库

            // Duplicate item numbers are harmless here, since the list only feeds the Contains
            // filter of the query below.
            List<string> itemNos = details.Select(e => e.item_no).ToList();

            var combitems =
                from i in Repository.t_bd_item_info
                where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                select i.item_no;


            List<string> combitem = combitems.ToList();

            if (combitem != null && combitem.Count > 0)
            {
                // For bundled items A01 and B02 the notice lists "A01,B02".
                string combinestrs = string.Join(",", combitem.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", combinestrs);
                SqlParameter[] sps ={
                                        new SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20),
                                        new SqlParameter("@tempsheet_no",System.Data.SqlDbType.VarChar,20)
                                     };
                sps[0].Value = master.sheet_no.Trim();
                sps[1].Value =string.Empty;
                // The procedure gets the trimmed sheet number and an empty temporary sheet number.
                int i = Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", sps);
                // Re-reads the master without tracking and copies its time_stamp onto master, so
                // master holds the stamp the procedure left rather than the one read before the
                // call.
                var masterupdate = Repository.t_ms_sheet_master.AsNoTracking().FirstOrDefault(e => e.sheet_no == master.sheet_no);
                if (masterupdate != null)
                {
                    master.time_stamp = masterupdate.time_stamp;
                }
                return true;

            }
            #endregion

            return true;
        }

        /// <summary>
        /// 处理保存新增主表的之后操作,如调用审核前检测，审核日志记录，状态设为未审核等
        /// </summary>
        protected override bool AfterNewSave(t_ms_sheet_master master,
            List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            //捆绑组合商品自动转成成分商品出库
            if (!CombineStaToComponent(master, details, ref err)) return false;

            //自动加工
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
            {
                // Runs only when Open_Auto_Process is "1"; an unset value defaults to "0" and
                // skips it.
                if (!this.AutoProcessToComponent(master, details, ref err)) return false;
            }


            // The base steps run only after both conversions have succeeded.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 处理更新保存单据后的操作
        /// </summary>
        protected override bool AfterUpdateSave(t_ms_sheet_master master,List<t_ms_sheet_detail> details,
            List<t_ms_sheet_detail> addedDetails, List<t_ms_sheet_detail> deletedDetails, List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Adds nothing; the update flow is exactly the base one.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);

        }
                /// <summary>
        /// 保存新单据，包括主表和明细表
        /// </summary>
        protected override bool SaveNew(
            t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo,
            ref string err)
        {
            try
            {
                //添加明细，以便和数据库一致
                if (details != null && details.Count > 0)
                {
                    // When pr_insert_ms_sheet_detail is absent, the details go through the
                    // repository; otherwise they are sent as one table-valued parameter.
                    bool isExistPro = GetExistProc("pr_insert_ms_sheet_detail");
                    if (!isExistPro)
                    {
                        Repository.Add<t_ms_sheet_detail>(details);
                        Repository.Save();
                    }
                    else
                    {
                        // SQL Server matches table-valued parameter columns by position, so this
                        // table's column order has to follow the im_sheet_detail type.
                        var tableNew = GetNewDetailTable();

                        // The first ten columns, memo, produce_date and row_id are filled. The
                        // rest go in as DBNull.
                        foreach (var detail in details)
                        {
                            System.Data.DataRow row = tableNew.NewRow();
                            row["sheet_no"] = detail.sheet_no;
                            row["item_no"] = detail.item_no;
                            row["order_qty"] = detail.order_qty;
                            row["real_qty"] = detail.real_qty;
                            row["large_qty"] = detail.large_qty;
                            row["orgi_price"] = detail.orgi_price;
                            row["valid_price"] = detail.valid_price;
                            row["sub_amt"] = detail.sub_amt;
                            row["sale_price"] = detail.sale_price;
                            row["tax"] = detail.tax;
                            row["memo"] = detail.memo;
                            row["produce_date"] = detail.produce_date;
                            row["row_id"] = detail.row_id;
                            tableNew.Rows.Add(row);
                        }
                        //存储过程参数创建
                        System.Data.SqlClient.SqlParameter[] parameterList = new System.Data.SqlClient.SqlParameter[]{
										new System.Data.SqlClient.SqlParameter("@detail",
										System.Data.SqlDbType.Structured){Value=tableNew,TypeName ="im_sheet_detail"}};
                        //执行调用语句
                        Repository.Database.ExecuteSqlCommand("pr_insert_ms_sheet_detail @detail", parameterList);
                    }
                }
                // The master is added and saved after the details, whichever path inserted them.
                Repository.Add<t_ms_sheet_master>(master);
                Repository.Save();
                return true;

            }
            catch (Exception ex)
            {
                // Any exception is turned into err and a false result instead of being thrown.
                err = ex.Message;
                return false;
            }

        }
        /// <summary>
        /// Builds an empty table with 21 columns declared by name only, in the order SaveNew relies
        /// on for the im_sheet_detail parameter.
        /// </summary>
        private DataTable GetNewDetailTable()
        {
            DataTable dt = new DataTable
            {
                Columns ={
                        {"sheet_no"},
                        {"item_no"},
                        {"order_qty"},
                        {"real_qty"},
                        {"large_qty"},
                        {"orgi_price"},
                        {"valid_price"},
                        {"sub_amt"},
                        {"sale_price"},
                        {"tax"},
                        {"valid_date"},
                        {"other1"},
                        {"other2"},
                        {"other3"},
                        {"num1"},
                        {"num2"},
                        {"num3"},
                        {"memo"},
                        {"produce_date"},
                        {"row_id"},
                    {"item_barcode"}}
            };


            return dt;
        }


        /// <summary>
        /// 创建审核通过单据
        /// </summary>
        protected override t_ms_sheet_master CreateApproveMaster(LliaoOutMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null master.
            if (dto == null) return null;
            t_ms_sheet_master master = new t_ms_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            // d_branch_no and bom_branch_no both take the DTO's bom_branch_no.
            master.d_branch_no = dto.bom_branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.bom_branch_no = dto.bom_branch_no;
            master.trans_flag = "";
            master.trans_no = "ME";
            master.db_no = "-";
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            // The time stamp comes from the DTO as the client read it, not from a fresh database
            // read.
            master.time_stamp = dto.time_stamp;
            master.branch_flag = "";
            // The approving operator becomes confirm_man, and work_date is the server's current
            // time.
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }




        /// <summary>
        /// 审核单据设置审核状态的属性
        /// </summary>
        protected override List<Expression<Func<t_ms_sheet_master, Object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_ms_sheet_master, Object>>> result =
                new List<Expression<Func<t_ms_sheet_master, object>>>();
            // The approval update is given approve_flag, confirm_man and work_date as its columns.
            result.Add(e => e.approve_flag);
            result.Add(e => e.confirm_man);
            result.Add(e => e.work_date);
            return result;
        }

        /// <summary>
        /// 判断要审核的单据是否符合要求，如果不符合返回err细节
        /// </summary>
        protected override bool BeforeApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo,
            ref string err)
        {
            try
            {

                //查找明细中数量为0的记录，并将其从传入进来的list中移除掉，并将其添加到删除列表中，需要更新一下数据库
                List<t_ms_sheet_detail> zeroDetails = details.Where(x => x.real_qty == 0).ToList();
                if (zeroDetails != null && zeroDetails.Count > 0)
                {
                    foreach (var zeroDetail in zeroDetails)
                    {
                        // With three lines where one has real_qty 0, two remain in details and the
                        // zero line becomes the deleted list passed on below.
                        details.Remove(zeroDetail);
                    }

                    //如果为空则出错
                    if (details.Count <= 0)
                    {
                        // Fails when every line had zero quantity.
                        err = "明细商品数量为0,请录入!";
                        return false;

                    }

                    // The zero lines are validated as deletions, with no added or updated lines.
                    if (!SheetValidator.ValidateBeforeUpdateSave(
                        master,
                        details,
                        null,
                        null,
                        zeroDetails,
                        ref err))
                    {
                        return false;
                    }

                    //这个方法用于更新和删除
                    if (!SaveUpdate(master, details, null, zeroDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }

                }

                decimal? sheetAmount = 0;
                //统计单据总金额
                string sheet_no = master.sheet_no.Trim();//单据编号
                // The amount is read from the stored master row, not from the master object, so
                // unsaved edits do not count.
                string sql = "select sheet_amt from t_ms_sheet_master where sheet_no = @sheet_no";
                List<decimal?> ret =
                  Repository.Database.SqlQuery<decimal?>(sql, new SqlParameter("@sheet_no", sheet_no)).ToList();
                // A missing row gives 0; otherwise TryDec converts the stored value.
                sheetAmount = ret.Count > 0 ? ret[0].TryDec() : 0;


                //单据金额为0时不能审核
                bool open = sysSetSrv.GetSystemValByVarId("oo_orderAmt_notzero", "0") == "1";

                // The zero-amount block applies only when oo_orderAmt_notzero is "1"; its default
                // is "0".
                if (open)
                {
                    if (sheetAmount == 0)
                    {
                        err = "单据金额为0，请先保存后再审核!";
                        return false;
                    }
                }

                // Base checks run only after the zero-line cleanup and the amount check pass.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);

            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// 处理审核后的操作
        /// </summary>
        protected override bool AfterApprove(
            t_ms_sheet_master master,
            List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {

            // Adds nothing to the base after-approve step.
            return base.AfterApprove(master, details, operId, branchNo, ref err);

        }

        /// <summary>
        /// Adds one branch filter to the base list: by area and header when an area is given,
        /// otherwise by the login branch.
        /// </summary>
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var whereList = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // A missing loginBranchNo key gives an empty string; the value is converted through
            // dynamic, so a value that is not a string fails at run time.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            // When isArea is false, the check short-circuits and areaNo is never trimmed.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Keeps branches of that class whose branch_header is "0000".
                whereList.Add(c => c.branch_clsno == areaNo.Trim() && c.branch_header == "0000");
            }
            else
            {

                if (loginBranchNo.Trim() != "0000")
                {

                    // For login branch "0012", this keeps branches whose branch_no starts with
                    // "0012".
                    whereList.Add(c => c.branch_no.Substring(0, 4) == loginBranchNo.Trim());

                }
                else
                {
                    // A "0000" login keeps only branches whose header is "0000".
                    whereList.Add(c => c.branch_header == "0000");
                }
            }


            return whereList;
        }

    }
}
