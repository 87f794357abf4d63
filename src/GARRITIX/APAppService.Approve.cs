/*
 * Approves a sheet and turns its master record into the approved state. ApproveSheet builds a
 * detached master from the DTO with CreateApproveMaster and validates it. It then opens one
 * database transaction that runs BeforeApprove, writes only the properties from
 * GetMasterApproveProperties, saves, runs AfterApprove and commits. DealApproveReturnMasterDTO
 * then copies the outcome back onto the caller's DTO. Failures come back as a null result with the
 * message in err. Helpers that run stored procedures to replace bundled or auto-process items with
 * their component items, and a builder for a stopped master, sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.GARRITIX;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;

using System.Linq.Expressions;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 调整单AppService类的实现
    /// </summary>
    public partial class APAppService
    {
        #region 调出单据时处理

        /// <summary>
        /// 捆绑转换成组件
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            // Contains on this in-memory list becomes an IN filter in the generated SQL, so
            // duplicate item numbers in the details do no harm.
            var itemNos = details.Select(e => e.item_no).ToList();
            var iquery = (from i in this.Repository.t_bd_item_info
                          where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                          select i.item_no);
            var nos = iquery.ToList();
            // When no detail item is flagged, msg is left untouched and nothing runs.
            if (nos != null && nos.Count > 0)
            {
                // For example, matches "A1" and "B2" give "A1,B2" inside the message.
                string noStr = string.Join(",", nos.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", noStr);

                //执行存储过程替换成分商品
                var parms = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                    new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                };
                // The sheet number is trimmed to fit the VarChar(20) parameter, and the temp sheet
                // number is passed as an empty string.
                parms[0].Value = master.sheet_no.Trim();
                parms[1].Value = string.Empty;
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", parms);
                // AsNoTracking reads the row from the database rather than the context's cached
                // copy, so master picks up the time_stamp the procedure left for later
                // concurrency-checked updates.
                var newMaster = this.Repository.t_im_sheet_master.AsNoTracking().FirstOrDefault(e => e.sheet_no == master.sheet_no);
                if (newMaster != null)
                {
                    master.time_stamp = newMaster.time_stamp;
                }
                // Both paths return true, so a caller can tell that a conversion ran only by msg
                // having been set.
                return true;
            }
            return true;

        }
        /// <summary>
        /// 自动加工捆绑转换成组件
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            var iquery = (from i in this.Repository.t_bd_item_info
                          where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                          select i.item_no);
            var nos = iquery.ToList();
            if (nos != null && nos.Count > 0)
            {
                string noStr = string.Join(",", nos.ToArray());
                msg = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!", noStr);

                //执行存储过程替换成分商品
                var parms = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                    new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                };
                parms[0].Value = master.sheet_no.Trim();
                parms[1].Value = string.Empty;
                // Unlike the bundled case, master.time_stamp is not re-read after this procedure.
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", parms);
                return true;
            }
            return true;
        }

        #endregion

        #region 审核单据
        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="detDTOs"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="err"></param>
        /// <param name="focus"></param>
        /// <returns></returns>
        public override APMasterDTO ApproveSheet(APMasterDTO mstDTO, List<APDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // These checks sit outside the try, so bad arguments throw to the caller instead of
            // being reported through err.
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (String.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (String.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");
            try
            {
                // The master is built from the DTO, not loaded, and carries the DTO's time_stamp
                // for the concurrency check on save.
                var master = this.CreateApproveMaster(mstDTO, operId, branchNo); //创建审核单据主表对象
                var details = detDTOs.Select(d => d.Cast<t_im_sheet_detail>()).ToList();

                //审核前检查验证
                if (!this.Validator.ValidateBeforeApprove(master, details, ref err, focus)) return null;

                // Matches the branch whose first four characters of branch_no equal branchNo.
                // First throws when none matches, and the outer catch turns that into err.
                var branch = Repository.t_bd_branch_info.Where(e => e.branch_no.Substring(0, 4) == branchNo).First();
                // A branch whose header is not "0000", or whose trade_type is "1", gets both other
                // and area approval marked done now. This overrides the "0" flags
                // CreateApproveMaster may have set.
                if (branch.branch_header != "0000" || branch.trade_type == "1")
                {
                    master.other_appr_flag = "1";
                    master.area_appr_flag = "1";
                    master.other_appr_date = DateTime.Now;
                    master.area_appr_date = DateTime.Now;
                }
                // BeforeApprove's saves, the property update and AfterApprove all share this
                // transaction.
                using (var dbContextTransaction = this.Repository.Database.BeginTransaction())
                {
                    try
                    {
                        //执行审核前的一些改变单据属性的操作子类可以重写此方法
                        if (!this.BeforeApprove(master, details, operId, branchNo, ref err))
                        {
                            // Returning without Commit disposes the transaction uncommitted, which
                            // rolls back anything BeforeApprove already wrote.
                            return null;
                        }
                        // A fresh list is built on each call, so the additions below affect only
                        // this approval.
                        var uppropertys = this.GetMasterApproveProperties(); //获取需修改的主单据属性名
                        if (branch.branch_header != "0000" || branch.trade_type == "1")
                        {
                            // These fields carry the values set at the branch check above. When
                            // both TransApprHQ and TransApprArea are false, they are already in
                            // the list.
                            uppropertys.Add(e => e.area_appr_flag);
                            uppropertys.Add(e => e.area_appr_date);
                            uppropertys.Add(e => e.other_appr_date);
                        }
                        // Only the listed properties are written, so other fields on the built
                        // master, such as branch_no or supcust_no, do not overwrite the stored
                        // row.
                        this.Repository.UpdateProperties(master, uppropertys); //更新单据属性
                        // A stale time_stamp surfaces here as OptimisticConcurrencyException,
                        // which the inner catch rolls back.
                        this.Repository.Save(); //提交

                        //执行审核后的一些额外操作，在一个事务里(如主子类处理等动作)
                        if (!this.AfterApprove(master, details, operId, branchNo, ref err))
                        {
                            return null;
                        }
                        // Commit happens only after AfterApprove succeeds, so a failure there also
                        // undoes the master update.
                        dbContextTransaction.Commit();
                    }
                    catch (System.Data.Entity.Core.OptimisticConcurrencyException) //捕获并发冲突异常
                    {
                        dbContextTransaction.Rollback(); //回滚
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        dbContextTransaction.Rollback(); //回滚
                        err = ex.Message;
                        return null;
                    }
                }
                // Runs only after a successful commit. Every failure path above returns null
                // before reaching it.
                this.DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName); //处理审核返回的单据DTO对象
                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException) //捕获并发冲突异常
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }



        /// <summary>
        /// 创建审核时的单据主表对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_im_sheet_master CreateApproveMaster(APMasterDTO dto, string operId, string branchNo)
        {
            // ApproveSheet rejects a null DTO first, so this null return is never reached from it.
            if (dto == null) return null;
            var master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            // The transaction type is fixed to "AP" whatever the DTO holds.
            master.trans_no = "AP";
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved; //设置已审核

            // When neither TransApprArea nor TransApprHQ is set, both approvals are stamped with
            // the current time and operator. Otherwise both flags start at "0" and no dates or
            // approvers are set.
            if (!TransApprArea && !TransApprHQ)
            {
                master.other_appr_flag = "1";
                master.other_appr_date = DateTime.Now;
                master.other_appr_man = operId;

                master.area_appr_flag = "1";
                master.area_appr_date = DateTime.Now;
                master.area_appr_man = operId;
            }
            else
            {
                master.other_appr_flag = "0";
                master.area_appr_flag = "0";
            }

            return master;
        }

        /// <summary>
        /// 处理状态后的DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(APMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            // The other-approval date is copied only when that approval is done, so otherwise the
            // DTO keeps its own value.
            if (master.other_appr_flag == "1")
                mstDTO.other_appr_date = master.other_appr_date;
            mstDTO.confirm_manName = operName;
            // Hands back the time_stamp that master holds after approval, for the caller's next
            // save.
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 获取审核时对主单据的更改属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Must stay in step with CreateApproveMaster under the same condition. Listing a field
            // that was not set there would write nulls over stored values.
            var properties = new List<Expression<Func<t_im_sheet_master, object>>>();

            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            if (!TransApprHQ && !TransApprArea)
            {
                properties.Add(e => e.other_appr_flag);
                properties.Add(e => e.other_appr_date);
                properties.Add(e => e.other_appr_man);
                properties.Add(e => e.area_appr_date);
                properties.Add(e => e.area_appr_flag);
                properties.Add(e => e.area_appr_man);
            }
            else
            {
                // Only the two flags are written here, because CreateApproveMaster sets no
                // approval dates or approvers in this case.
                properties.Add(e => e.other_appr_flag);
                properties.Add(e => e.area_appr_flag);
            }
            return properties;
        }
        /// <summary>
        /// 单据审核前处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details">已是最新数据</param>
        /// <param name="operId"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Only lines whose real_qty is exactly 0 are dropped, and null quantities are
                // kept. For quantities 0, null and 5, only the first line is removed.
                var noqtyDetail = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();//数量为0  的数据
                if (noqtyDetail != null && noqtyDetail.Count > 0)
                {
                    foreach (var det in noqtyDetail)
                    {
                        // This removes lines from the caller's list itself, so ApproveSheet and
                        // AfterApprove see the trimmed details.
                        details.Remove(det);
                    }
                    // A sheet whose every line had zero quantity cannot be approved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The zero-quantity lines are passed separately from the kept lines to both
                    // validation and SaveUpdate. The stored sheet is updated to match the trimmed
                    // list before approval.
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, noqtyDetail, ref err))
                    {
                        return false;
                    }

                    if (!this.SaveUpdate(master, details, null, noqtyDetail, null, operId, branchNo, ref err))
                        return false;
                }

                // The base pre-approval step runs whether or not any lines were removed.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Exceptions become a false result. ApproveSheet then returns null and leaves the
                // transaction uncommitted.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 单据审核后处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details">已是最新数据</param>
        /// <param name="operId"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds nothing of its own and defers entirely to the base post-approval step.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion

        #region 停止单据的处理
        /// <summary>
        /// 创建停止状态的单据主表对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_im_sheet_master CreateStopMaster(APMasterDTO dto, string operId, string branchNo)
        {
            // Only the identity fields, the time_stamp for the concurrency check and the new
            // status are filled in. Every other field stays at its default.
            if (dto == null) return null;
            var master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.order_status = OrderStatus.Stop; //设为已停状态
            return master;
        }
        #endregion
    }
}
