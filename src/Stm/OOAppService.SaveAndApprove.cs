/*
 * Adds the save and approval hooks for one kind of stock sheet (a t_im_sheet_master header with
 * t_im_sheet_detail rows) on top of the base service's workflow. SaveNew writes the details, then
 * the header. AfterNewSave then has a stored procedure turn bundled items into their component
 * items, re-reads the header's time_stamp, and may run automatic processing when a setting asks
 * for it. BeforeApprove removes rows whose real quantity is zero and saves that removal. It then
 * reads the stored sheet amount from the database and can refuse approval when it is zero. The
 * class also limits which branches can be picked for the sheet.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 调拨出库服务类
    /// </summary>
    public partial class OOAppService
    {
        #region 检查调出商品中包含捆绑商品的情形
        /// <summary>
        /// 检查调出商品中包含捆绑商品的情形
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            #region 处理调出商品中为捆绑商品需按成分商品出库的情形
            // The item numbers are matched against t_bd_item_info in one query, and only items
            // with combine_sta "1" come back. The query returns an empty list when no bundles are
            // present, and the method then skips straight to returning true.
            var itemNos = details.Select(e => e.item_no).ToList();
            var list = this.Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no).ToList();
            if (list != null && list.Count > 0)
            {
                //存在捆绑商品的情形
                var itemNo = string.Join(",", list.ToArray());//调出商品中有捆绑商品的自编码
                // The bundled item numbers are joined with commas, so items A1 and B2 produce
                // "A1,B2" in the message. The method returns true whether bundles were found or
                // not, and msg is set only when they were.
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", itemNo);
                SqlParameter[] sps = new SqlParameter[] {
                            new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                            new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                        };
                sps[0].Value = master.sheet_no.Trim();
                sps[1].Value = string.Empty;
                //进行捆绑商品转换成成分商品出库
                int i = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", sps);
                // AsNoTracking reads the row straight from the database rather than from an entity
                // already tracked by the context, so the time_stamp changed by the procedure is
                // what gets copied back.
                var m = this.Repository.t_im_sheet_master.AsNoTracking().FirstOrDefault(e => e.sheet_no == master.sheet_no);
                if (m != null)
                {
                    master.time_stamp = m.time_stamp;//由于执行存储过程导致时间戳变化，因此需重新刷新时间戳
                }
                return true;
            }
            #endregion
            return true;
        }
        #endregion

        #region 暂存完成后
        /// <summary>
        /// 暂存完成后
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            //检查调出商品中包含捆绑商品的情形
            if (!CombineStaToComponent(master, details, ref err)) return false;
            //参数  1开启自动拆分装
            if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
                if (!this.AutoProcessToComponent(master, details, ref err)) return false;
            // The hooks run in a fixed order: bundle conversion, then automatic processing (only
            // when Open_Auto_Process is "1", default "0"), then the base hook. The first one that
            // returns false stops the rest.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }
        #endregion

        #region 暂存修改完成
        /// <summary>
        /// 暂存修改完成后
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
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Updates pass straight to the base hook, so bundle conversion and automatic
            // processing run only after a new save.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        #endregion

        #region  保存新增单据
        /// <summary>
        /// 保存新增单据，重载基类的保存新增
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool SaveNew(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception is turned into err plus a false return. The details are written before
            // the header, and each has its own save call.
            try
            {
                //明细
                if (details != null && details.Count > 0)
                {
                    // A stored procedure named pr_insert_im_sheet_detail decides the path: if it
                    // exists, every detail goes in one call through a table-valued parameter;
                    // otherwise the details go through the repository.
                    bool isExistProInsert = base.GetExistProc("pr_insert_im_sheet_detail");//查看是否存在pr_insert_im_sheet_detail存储过程
                    var isTableValue = isExistProInsert;//(table参数类型)

                    if (!isTableValue)
                    {
                        this.Repository.Add(details);
                        this.Repository.Save();
                    }
                    else
                    {
                        //使用（table参数类型）的存储过程
                        //t-sql 使用table类型作为存储过程参数 有限制条件 先构建参数值
                        DataTable details_table = GetNewDetailTable();
                        // Each detail becomes one row. The value written to each column must stay
                        // in step with the columns built by GetNewDetailTable.
                        DataRow dr;
                        foreach (var detail in details)
                        {
                            dr = details_table.NewRow();
                            dr["sheet_no"] = detail.sheet_no;
                            dr["item_no"] = detail.item_no;
                            dr["order_qty"] = detail.order_qty;
                            dr["real_qty"] = detail.real_qty;
                            dr["large_qty"] = detail.large_qty;
                            dr["orgi_price"] = detail.orgi_price;
                            dr["valid_price"] = detail.valid_price;
                            dr["sub_amt"] = detail.sub_amt;
                            dr["sale_price"] = detail.sale_price;
                            dr["tax"] = detail.tax;
                            dr["valid_date"] = detail.valid_date;
                            dr["other1"] = detail.other1;
                            dr["other2"] = detail.other2;
                            dr["other3"] = detail.other3;
                            dr["num1"] = detail.num1;
                            dr["num2"] = detail.num2;
                            dr["num3"] = detail.num3;
                            dr["memo"] = detail.memo;
                            dr["produce_date"] = detail.produce_date;
                            dr["row_id"] = detail.row_id;
                            dr["item_barcode"] = detail.item_barcode;
                            details_table.Rows.Add(dr);
                        }
                        SqlParameter[] sps = new SqlParameter[]
                        {new SqlParameter("@detail",SqlDbType.Structured){ Value = details_table,TypeName="im_sheet_detail"}};
                        this.Repository.Database.ExecuteSqlCommand("pr_insert_im_sheet_detail @detail", sps);
                    }

                }
                // The header is added only after the details have been written, on both paths.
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
        //明细记录表格
        private DataTable GetNewDetailTable()
        {
            // Adding columns by name alone creates string columns, so every value, numbers and
            // dates included, is sent as text. A table-valued parameter maps columns by position,
            // so this order has to match the im_sheet_detail type.
            DataTable details_table = new DataTable
            {
                Columns = {"sheet_no"
                ,"item_no"
                ,"order_qty"
                ,"real_qty"
                ,"large_qty"
                ,"orgi_price"
                ,"valid_price"
                ,"sub_amt"
                ,"sale_price"
                ,"tax"
                ,"valid_date"
                ,"other1"
                ,"other2"
                ,"other3"
                ,"num1"
                ,"num2"
                ,"num3"
                ,"memo"
                ,"produce_date"
                ,"row_id"
                ,"item_barcode"
            }
            };
            return details_table;
        }
        #endregion

        #region 创建单据master记录
        #endregion

        #region 处理审核时候的回填DTO
        #endregion 
        #region 返回表头审核属性表达式集合
        /// <summary>
        /// 返回表头审核属性表达式集合
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            // A new list is built on each call, so a caller that changes it does not affect later
            // calls. It holds exactly three header fields: approve_flag, confirm_man and
            // work_date.
            var props = new List<Expression<Func<t_im_sheet_master, object>>>();
            props.Add(e => e.approve_flag);
            props.Add(e => e.confirm_man);
            props.Add(e => e.work_date);
            return props;
        }
        #endregion

        #region 审核前
        /// <summary>
        /// 审核前 
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // The zero-quantity rows are copied into their own list first, so removing them
                // from details does not disturb the loop. Removing them also changes the list the
                // caller passed in.
                var noExistData = details.Where(x => x.real_qty == 0).ToList();
                if (noExistData != null && noExistData.Count() > 0)
                {
                    foreach (var item in noExistData)
                    {
                        details.Remove(item);
                    }
                    // If every row had a zero quantity, approval stops here and nothing is saved.
                    if (details.Count() <= 0)
                    {
                        err = "明细商品数量为0,请录入!"; return false;
                    }
                    #region 是否合法
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, noExistData, ref err, null)) return false;
                    #endregion
                    #region 删除实数为0的明细记录
                    // The removed rows are passed in the position that AfterUpdateSave calls
                    // deletedDetails. For example, with three rows of which one has real_qty 0,
                    // two rows are kept and the one row is deleted.
                    if (!this.SaveUpdate(master, details, null, noExistData, null, operId, branchNo, ref err)) return false;
                    #endregion
                }

                decimal orderAmt = 0;

                string sql = @"select sheet_amt from t_im_sheet_master where sheet_no = @sheet_no";
                // The amount is read from the stored header, not from the master object, so it
                // reflects any save just made above. A missing row gives 0.
                var dt = this.Repository.Database.SqlQuery<decimal?>(sql, new SqlParameter("@sheet_no", master.sheet_no.Trim())).ToList();
                orderAmt = dt.Count > 0 ? dt[0].TryDec() : 0;

                //单据金额不能等于0
                if (this.sysSetSrv.GetSystemValByVarId("oo_orderAmt_notzero", "0", true) == "1")
                {
                    if (orderAmt == 0)
                    {
                        err = "单据金额为0，请先保存后再审核!";
                        return false;
                    }
                }

                // The base check runs only after the local checks pass, using the already-filtered
                // details.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        #endregion

        #region 审核后
        /// <summary>
        /// 审核后
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Approval adds no steps of its own here and defers to the base hook.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

        #region 不允许配送总部调出，需减掉总部机构
        /// <summary>
        /// 配送机构查询条件
        /// </summary>
        /// <param name="isArea">是否根据 配送中心编码判断 1->是 0不是的话 表示 根据当前 门店</param>
        /// <param name="areaNo">配送中心编码</param>
        /// <param name="queryParams">扩展条件参数</param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // The base conditions are kept, and one more condition is added to them.
            var where = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // When the query parameters have no loginBranchNo key, the branch number is taken as
            // an empty string.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";

            // When picking by area, only branches in class areaNo whose branch_header is "0000"
            // are offered.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                where.Add((e) => e.branch_clsno == areaNo.Trim() && (e.branch_header == "0000"));
            }
            else
            {
                //登录 非总部 只能查询本身机构
                if (loginBranchNo.Trim() != "0000") where.Add((e) => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                else where.Add((e) => e.branch_header == "0000");
            }


            // The list returned is the base list with one added condition.
            return where;
        }


        #endregion
    }
}
