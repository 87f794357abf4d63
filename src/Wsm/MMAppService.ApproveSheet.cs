/*
 * Approves a stock sheet in one database transaction and lists or imports the sheets and order
 * lines it works with. ApproveSheet turns the DTOs into entities and runs the validators. Inside
 * the transaction it calls BeforeApprove, saves the master's approval fields, raises delivered
 * quantities on the linked reservation plans, then calls AfterApprove before committing.
 * BeforeApprove may shrink the shared detail list, and the later steps see that shorter list. The
 * two ImportVoucherOrderDetails overloads read orders for sheet type "WO" from t_order_bill_weixin
 * and pass other types to the base class.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class MMAppService
    {
        /// <summary>
        /// Runs inside ApproveSheet's transaction, so the deletion saved here is undone if a later
        /// step fails.
        /// </summary>
        protected override bool BeforeApprove(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            List<t_wm_sheet_detail> delDetails;
            try
            {
                // Lines with both real_qty and send_qty at zero are dropped. For example, with
                // three lines where one is 0/0, two remain and the third is passed to SaveUpdate
                // as a deleted line.
                delDetails = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if (delDetails != null && delDetails.Count > 0)
                {
                    foreach (var item in delDetails)
                    {
                        // Removing from the caller's list means CombineStaToComponent, the base
                        // BeforeApprove and AfterApprove only see the lines that remain.
                        details.Remove(item);
                    }
                    // If every line was zero, approval is refused rather than saving a sheet with
                    // no lines.
                    if (!(details.Count > 0))
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    //验证明细的有效性
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delDetails, ref err))
                        return false;
                    //删除明细
                    if (!this.SaveUpdate(master, details, null, delDetails, null, operId, branchNo, ref err))
                        return false;
                }

                // Runs whether or not any lines were deleted.
                if (!CombineStaToComponent(master, details, ref err))
                {
                    return false;
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes a false result with its message, so ApproveSheet rolls
                // back instead of catching it.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns the same mstDTO on success and null on any failure, with the reason in err. The
        /// argument checks sit outside the try, so those exceptions reach the caller.
        /// </summary>
        public override MMMasterDTO ApproveSheet(MMMasterDTO mstDTO, List<MMDetailDTO> detDTOs, string operId, string operName, string branchNo,
            string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (String.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (String.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                //转换
                t_wm_sheet_master master = CreateApproveMaster(mstDTO, operId, branchNo);
                // Each detail is built against the new master entity so it can refer to its
                // header.
                List<t_wm_sheet_detail> details = detDTOs.Select(detDTO =>
                    CreateApproveDetail(detDTO, master)).ToList();

                List<t_wm_sheet_detail_extension> extensionDetails = CreateExtensionDetail(detDTOs, details);
                // A true result here stops approval with null before any transaction is opened.
                if (_mmValidator.ValidateMilkPlanFlag(extensionDetails, ref err, focus))
                {
                    return null;
                }

                if (!_mmValidator.ValidateBeforeApprove(master, details, ref err, focus))
                {
                    return null;
                }

                //调整库存量
                //保存
                //调整预约量
                using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        //前处理
                        if (!this.BeforeApprove(master, details, operId, branchNo, ref err))
                        {
                            // Leaving the using block without Commit ends the transaction
                            // uncommitted.
                            return null;
                        }

                        var getMasterApproveProperties = GetMasterApproveProperties();

                        // Only the properties listed by GetMasterApproveProperties are written on
                        // the master.
                        this.Repository.UpdateProperties(master, getMasterApproveProperties);

                        this.Repository.Save();

                        // Every DTO's plan_id is collected, including null or repeated ones. The
                        // Contains query returns each matching plan once, so a plan named on two
                        // lines is raised only once.
                        var planIdList = detDTOs.Select(u => u.plan_id).ToList();
                        var businessInfo = Repository.t_rm_vip_reserve_milk_plan.AsNoTracking().Where(n => planIdList.Contains(n.id)).ToList();
                        businessInfo.ForEach(u =>
                        {
                            // Only plans with sheet_flag "1" or "3" change. For example, real_qty
                            // 2 and plan_qty 5 give 7 with flag "1", while flag "2" leaves 2.
                            u.real_qty += u.sheet_flag == "1" || u.sheet_flag == "3" ? u.plan_qty : 0;
                        });
                        this.Repository.Update<t_rm_vip_reserve_milk_plan>(businessInfo);
                        // Saved before AfterApprove so its work runs against the updated plans in
                        // the same transaction.
                        this.Repository.Save();
                        if (!this.AfterApprove(master, details, operId, branchNo, ref err))
                        {
                            return null;
                        }

                        trans.Commit();
                    }
                    catch (OptimisticConcurrencyException)
                    {
                        // Raised when the saved row no longer matches what was read. The message
                        // tells the user another user changed the sheet and it must be reopened.
                        trans.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }

                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                return mstDTO;

            }
            catch (OptimisticConcurrencyException)
            {
                // Catches concurrency errors thrown outside the transaction block, such as during
                // conversion or while building the returned DTO.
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
        /// Returns approved sheets only. The filters are added to the caller's own list, which is
        /// created here if null.
        /// </summary>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_wm_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            if (queryExp == null) queryExp = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            // A null sheetType makes this filter pass every row, so sheets of all types are
            // listed.
            queryExp.Add(m => sheetType == null || m.trans_no == sheetType);
            queryExp.Add(m => m.approve_flag == "1");//已审核
            var list = Repository.Query<t_wm_sheet_master, string>(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);
            return Convert2SheetNoDTO(list);
        }

        public override List<MMDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo)) throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType)) throw new ArgumentNullException("sheetType");
            // A pageIndex of 0 is allowed and pageSize must be at least 1. Null for either skips
            // its check.
            if (pageIndex != null && pageIndex < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var details = new List<MMDetailDTO>();
            total = 0;

            // The comparison is exact and case-sensitive, so only "WO" reads t_order_bill_weixin.
            if (sheetType == "WO")
            {
                var queryExp = new List<Expression<Func<t_order_bill_weixin, bool>>>();
                queryExp.Add(d => d.sheet_no == voucherNo);//订单编号
                // All rows of the order share the same sheet_no and are paged in flow_id order.
                // total comes from this query.
                var datas = Repository.Query<t_order_bill_weixin, decimal?>(queryExp, d => d.flow_id, true, pageIndex, pageSize, out total);

                var dtos = ConvertVoucher2DetailDTO(datas);
                // If the conversion returns null or nothing, an empty list is returned while total
                // still holds the row count.
                if (dtos != null && dtos.Count > 0)
                {
                    details.AddRange(dtos);
                }
            }
            else
            {
                // Replaces the empty list with the base result, which also sets total.
                details = base.ImportVoucherOrderDetails(voucherNo, pageIndex, pageSize, out total);
            }
            return details;
        }

        /// <summary>
        /// 导入微商城订单
        /// </summary>
        public List<MMDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo)) throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType)) throw new ArgumentNullException("sheetType");
            if (pageIndex != null && pageIndex < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var details = new List<MMDetailDTO>();
            total = 0;

            if (sheetType == "WO")
            {
                var queryExp = new List<Expression<Func<t_order_bill_weixin, bool>>>();
                queryExp.Add(d => d.sheet_no == voucherNo);//订单编号
                var datas = Repository.Query<t_order_bill_weixin, decimal?>(queryExp, d => d.flow_id, true, pageIndex, pageSize, out total);

                var dtos = ConvertVoucher2DetailDTO(datas, branchNo);
                if (dtos != null && dtos.Count > 0)
                {
                    details.AddRange(dtos);
                }
            }
            else
            {
                details = base.ImportVoucherOrderDetails(voucherNo, branchNo, pageIndex, pageSize, out total);
            }
            return details;
        }



        #region 公司内部设置




        /// <summary>
        /// 结算有效期
        /// </summary>
        public int PayValidDay
        {
            // Calls _poSetSrv on every read with no caching, so each access queries the setting
            // again.
            get
            {
                return _poSetSrv.PayValidDay();
            }
        }



        #endregion
    }
}
