/*
 * Adds the return-sheet hooks around save and approve of the shared sheet service, working on a
 * t_ms_sheet_master row and its t_ms_sheet_detail lines. After a new save, bundled items are
 * expanded by a stored procedure and, if the system setting is on, auto-processed before the base
 * hook runs. New saves insert details through the repository or through a table-valued procedure,
 * and then the master. Before approve, zero-quantity lines are dropped and the sheet is re-saved,
 * and the stored sheet amount is checked. Branch lookups are narrowed by area or by login branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 进销存 - 裸价退货单 - 业务接口实现
    /// </summary>
    public partial class LliaoBackAppService


    {
        /// <summary>
        /// Returns true on every path. msg is set only when a detail item has combine_sta "1"; the
        /// whole sheet then goes to pr_dm_combitem. A failure in the query or the procedure
        /// surfaces as an exception, not as false.
        /// </summary>
        private bool CombineStaToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {
            // itemNos feeds Contains, which the query provider turns into an IN list, so repeated
            // item numbers in details do no harm.
            var itemNos = details.Select(e => e.item_no).ToList();
            var query = Repository.t_bd_item_info
                 .Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var list = query.ToList();
            if (list != null && list.Count > 0)
            {
                // Example: flagged items A01 and B02 give "A01,B02" inside the message.
                var itemStr = string.Join(",", list.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", itemStr);
                var queryParams = new SqlParameter[]
                {
                new SqlParameter("@sheet_no", SqlDbType.VarChar,20),
                new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)   
                };
                // The sheet number is trimmed to match the stored key; both parameters are
                // declared 20 characters wide, and @tempsheet_no is always sent as an empty
                // string.
                queryParams[0].Value = master.sheet_no.Trim();
                queryParams[1].Value = string.Empty;
                var ret = Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no",
                queryParams);
                // The procedure may rewrite the stored master, so its time_stamp is re-read
                // without tracking and copied onto the in-memory master, which later code then
                // holds with the current value.
                var mst = Repository.t_ms_sheet_master.AsNoTracking().FirstOrDefault(e => e.sheet_no == master.sheet_no);
                if (mst != null)
                {
                    master.time_stamp = mst.time_stamp;
                }
                return true;
            }
            return true;
        }
        protected override bool AfterNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Runs in order: bundle expansion, then auto processing only when Open_Auto_Process is
            // "1", then the base hook; any false stops the chain and leaves err set.
            if (!CombineStaToComponent(master, details, ref err))
                return false;
            //如果开启自动加工，需要把母件分解成子件
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process") == "1")
            {
                if (!AutoProcessToComponent(master, details, ref err))
                    return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details
            , List<t_ms_sheet_detail> addedDetails, List<t_ms_sheet_detail> deletedDetails
            , List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {

            // Adds no work on update, so bundle expansion and auto processing run only after a new
            // save.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Details are written before the master; with null or empty details only the master is
        /// added. Any exception is caught, its message goes to err and false is returned.
        /// </summary>
        protected override bool SaveNew(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                if (details != null && details.Count > 0)
                {
                    // When pr_insert_ms_sheet_detail is absent the lines go in through the
                    // repository; otherwise they are sent as one table-valued parameter.
                    var exist = GetExistProc("pr_insert_ms_sheet_detail");
                    if (!exist)
                    {
                        Repository.Add<t_ms_sheet_detail>(details);
                        Repository.Save();
                    }
                    else
                    {
                        // Columns are filled by position for the table type im_sheet_detail, so
                        // keep their order in step with it. The first ten, memo, produce_date and
                        // row_id are set here; the others go in as DBNull.
                        var dt = GetNewDetailTable();

                        foreach (var e in details)
                        {
                            DataRow dr = dt.NewRow();
                            dr["sheet_no"] = e.sheet_no;
                            dr["item_no"] = e.item_no;
                            dr["order_qty"] = e.order_qty;
                            dr["real_qty"] = e.real_qty;
                            dr["large_qty"] = e.large_qty;
                            dr["orgi_price"] = e.orgi_price;
                            dr["valid_price"] = e.valid_price;
                            dr["sub_amt"] = e.sub_amt;
                            dr["sale_price"] = e.sale_price;
                            dr["tax"] = e.tax;
                            dr["memo"] = e.memo;
                            dr["produce_date"] = e.produce_date;
                            dr["row_id"] = e.row_id;
                            dt.Rows.Add(dr);
                        }
                        // The structured parameter must carry the server table type name
                        // im_sheet_detail, or the call cannot bind the DataTable.
                        SqlParameter[] queryParams = new SqlParameter[]
                    {
                        new SqlParameter("@detail", SqlDbType.Structured)
                        {
                            Value = dt,
                            TypeName = "im_sheet_detail"
                        }
                    };
                        Repository.Database.ExecuteSqlCommand("pr_insert_ms_sheet_detail @detail", queryParams);
                    }

                }
                // The master is saved last in a separate Save, so in the procedure path the
                // details are already stored when this runs.
                Repository.Add(master);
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
        /// Each column is added by name only, so its DataType is string and the numbers and dates
        /// assigned in SaveNew are held as strings; a new table is built on every call.
        /// </summary>
        private DataTable GetNewDetailTable()
        {
            var dt = new DataTable()
            {
                Columns ={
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
                    "item_barcode",}
            };
            return dt;
        }
        /// <summary>
        /// Fills the DTO returned after approve: work_date and time_stamp come from the master as
        /// it now stands, the confirmer from the operator passed in, and isApproved is forced true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(
            LliaoBackMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;

            mstDTO.isApproved = true;
        }
        /// <summary>
        /// Builds a new list on each call with three selectors: approve_flag, confirm_man and
        /// work_date.
        /// </summary>
        protected override List<Expression<Func<t_ms_sheet_master, object>>> GetMasterApproveProperties()
        {
            var mlist = new List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, object>>>
            {
               e => e.approve_flag,
               e => e.confirm_man,
               e => e.work_date,
            };
            return mlist;

        }
        protected override bool BeforeApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Lines with real_qty exactly 0 are removed from the caller's details list in
                // place and passed as the deleted set to validation and SaveUpdate. Example: three
                // lines with one zero leave two lines and one deletion; if every line is zero the
                // approve fails here.
                var zerodetail = details.Where(x => x.real_qty == 0).ToList();

                if (zerodetail != null && zerodetail.Count > 0)
                {
                    foreach (var x in zerodetail)
                    {
                        details.Remove(x);
                    }

                    if (!(details.Count > 0))
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    if (!SheetValidator.ValidateBeforeUpdateSave(
                      master, details, null, null, zerodetail, ref err))
                        return false;

                    if (!SaveUpdate(master, details, null, zerodetail, null, operId, branchNo, ref err))
                        return false;

                }
                // The amount is read back from the database rather than from master, so it
                // reflects any re-save just done; if no row comes back it is 0.
                decimal orderAmt = 0;
                var sheet_no = master.sheet_no.Trim();
                var sqlAmt = "select sheet_amt from t_ms_sheet_master where sheet_no = @sheet_no";
                var amtList = Repository.Database.SqlQuery<decimal?>(sqlAmt, new SqlParameter("@sheet_no", sheet_no)).ToList();


                orderAmt = amtList.Count > 0 ? amtList[0].TryDec() : 0;

                // The zero-amount block applies only when oo_orderAmt_notzero is "1"; otherwise a
                // zero amount still passes to the base check.
                var isCheck = sysSetSrv.GetSystemValByVarId("oo_orderAmt_notzero") == "1";
                if (isCheck && orderAmt == 0)
                {
                    err = "单据金额为0，请先保存后再审核!";
                    return false;
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        protected override bool AfterApprove(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var expList = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // loginBranchNo is "" when the key is missing.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            // With an area given, only branches in that class whose branch_header is "0000" match.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                expList.Add(e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000");
            }
            else
            {
                // Example: login branch 0101 matches branch_no 010105, since the first four
                // characters are compared; login 0000 instead matches every branch whose
                // branch_header is "0000".
                if (loginBranchNo.Trim() != "0000")
                {
                    expList.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
                else
                {
                    expList.Add(e => e.branch_header == "0000");
                }
            }
            // The returned list is the base list with exactly one expression added.
            return expList;
        }

    }

}
