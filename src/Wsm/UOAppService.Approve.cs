/*
 * Holds the approval hooks and two query overrides for the wholesale sales sheet service.
 * BeforeApprove runs a fixed pipeline: it drops lines whose real and send quantities are both zero
 * and saves that, stamps each remaining line with an average cost, records cost snapshot rows,
 * saves again, links contracts, and then runs auto-processing and recheck comparison, each only if
 * its system setting is "1". The base approval runs only if every earlier step succeeds. Any
 * exception becomes false with its message in err. The query overrides filter sheet numbers and
 * pick the detail source by sheet type.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.GARRITIX;
#endregion

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发销售服务类
    /// </summary>
    public partial class UOAppService

    {

        /// <summary>
        /// 审核时更新的主表属性
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterApproveProperties()
        {
            // These three expressions name the only master columns that the approval update
            // writes.
            return new List<Expression<Func<t_wm_sheet_master, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man,
                e => e.work_date
            };
        }

        /// <summary>
        /// 审核前进行的验证及明细数量为0判断，并创建批发销售成本单。
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                #region 自动删除数量为0的明细
                // A line is dropped only when both quantities are zero, so a line with real_qty 0
                // and send_qty 5 is kept.
                var removeDetails = details.Where( x=>x.real_qty==0 && x.send_qty==0  ).ToList();
                if (removeDetails != null && removeDetails.Count > 0)
                {
                    foreach (var detail in removeDetails)
                    {
                        details.Remove(detail);
                    }
                    // If every line was zero, approval is refused before anything is validated or
                    // saved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    else
                    {
                        // The pruned sheet is validated and saved before costing, so the removed
                        // lines get no cost rows. Either call failing stops approval with err
                        // already set by that call.
                        if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, removeDetails, ref err))
                            return false;
                        if (!SaveUpdate(master, details, null, removeDetails, null, operId, branchNo, ref err))
                            return false;
                    }
                }
                
                #endregion

                #region 填充批发销售成本单明细是数据
                var originList = new List<t_wm_sheet_detail_origin>();
                foreach (var detail in details)
                {
                    // Cost is looked up one item at a time for the master's branch. First() throws
                    // if nothing comes back, and the catch below turns that into err.
                    var avgCost = GetAvgCost(new List<string> { detail.item_no }, master.branch_no);
                    var costPrice = avgCost.First().price;
                    // The cost is also set on the detail itself so that the following SaveUpdate
                    // stores it with the line.
                    detail.cost_price = costPrice;

                    // Each snapshot row copies the line's identity, quantities and prices, with
                    // order_qty and come_num fixed at 0.
                    var origin = new t_wm_sheet_detail_origin
                    {
                        flow_id = detail.flow_id,
                        row_id = detail.row_id,
                        item_no = detail.item_no,
                        large_qty = detail.large_qty,
                        order_qty = 0,
                        come_num = 0,
                        memo = detail.memo,
                        real_qty = detail.real_qty,
                        send_qty = detail.send_qty,
                        sheet_no = detail.sheet_no,
                        sub_amt = detail.sub_amt,
                        tax = detail.tax,
                        valid_price = detail.valid_price,
                        sale_price = detail.sale_price,
                        orgi_price = detail.orgi_price,
                        num1 = detail.num1,
                        cost_price = costPrice,
                        package_ratio = detail.package_ratio,
                        produce_date = detail.produce_date,
                        item_barcode = detail.item_barcode,
                        valid_date = detail.valid_date
                    };

                    originList.Add(origin);

                }
                // All snapshot rows are added in one call after the loop, so a cost lookup failure
                // partway through adds none of them.
                Repository.Add(originList);

                // The details are saved again after their cost_price values were set.
                if (!SaveUpdate(master, details, null, null, details, operId, branchNo, ref err))
                    return false;
                
                #endregion
                

                #region 合同关联
                // Contract linking runs on every approval, and a failure stops approval.
                if (!CombineStaToComponent(master, details, ref err))
                {
                    return false;
                }
                #endregion

                #region 自动处理
                // The setting defaults to "0", so auto-processing runs only when it is explicitly
                // "1".
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
                {
                    if (!AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }
                #endregion

                #region 核对
                // With so_check set to "1", approval requires a matching, approved recheck sheet.
                if (sysSetSrv.GetSystemValByVarId("so_check", "0") == "1")
                {
                    if (!ValidateContrast(master, details,ref err))
                    {
                        return false;
                    }
                }
                #endregion

                // The base approval runs last, only after all steps above have passed.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // No rollback happens here, so saves and adds made before the exception are not
                // undone by this method.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The recheck sheet is the first t_im_sheet_master whose voucher_no equals this sheet's
        /// number. It is checked for existence, then for differences, then for approval, so a sheet
        /// that is unapproved and also differs reports the difference.
        /// </summary>
        public bool ValidateContrast(t_wm_sheet_master master, IList<t_wm_sheet_detail> details, ref string msg)
        {
            var voucher_no = string.Empty;
            voucher_no = master.sheet_no;
            var wose = Repository.t_im_sheet_master.Where(t => t.voucher_no == voucher_no).FirstOrDefault();
            if (wose == null)
            {
                msg = "批发销售单审核前必须复核，请先做复核单！";
                return false;
            }
            else
            {
                CHAppService chAppService = new CHAppService();
                if (!chAppService.ContrastSheet(wose.sheet_no, voucher_no, ref msg))
                {
                    // This replaces whatever message ContrastSheet wrote into msg.
                    msg = string.Format("复核单{0}存在差异，请修改复核单或批发销售单！", wose.sheet_no);
                    return false;
                }
                // Only approve_flag "1" counts as approved.
                if (wose.approve_flag != "1")
                {
                    msg = string.Format("批发销售单{0}已做复核单{1}，请先审核复核单！", voucher_no, wose.sheet_no);
                    return false;
                }
            }
            return true;
        }



        #region 补充方法


        /// <summary>
        /// 查询单据编号列表
        /// </summary>
        /// <param name="sheetType"></param>
        /// <param name="queryExp"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType,
            List<Expression<Func<t_wm_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            #region 参数检查

            // When the caller passes a list, the filters below are appended to that same list.
            if (queryExp == null) queryExp = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            // A null sheetType makes this filter match every trans_no.
            queryExp.Add(t => sheetType == null || t.trans_no == sheetType);
            // Only approved sheets whose SeasonalOrder is "1" are listed.
            queryExp.Add(t => t.approve_flag == "1");
            queryExp.Add(t => t.SeasonalOrder == "1");

            // Results are ordered by sheet_no and paged, and total receives the count from the
            // repository query.
            var sheets = Repository.Query<t_wm_sheet_master, string>(queryExp, q => q.sheet_no, false, pageIndex, pageSize, out total);

            var listDTO = Convert2SheetNoDTO(sheets);
            return listDTO;

            #endregion
        }


        /// <summary>
        /// 查询导入单据明细信息
        /// </summary>
        /// <param name="voucherNo"></param>
        /// <param name="sheetType"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public override List<SODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType,
            int? pageIndex, int? pageSize, out int total)
        {
            #region 参数检查

            // Both pageIndex and pageSize may be null, pageIndex may be 0, and pageSize must be at
            // least 1.
            if (string.IsNullOrEmpty(voucherNo)) throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType)) throw new ArgumentNullException("sheetType");
            if ((pageIndex.HasValue) && (pageIndex.Value < 0))
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if ((pageSize.HasValue) && (pageSize.Value <= 0))
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            #endregion
            var list = new List<SODetailDTO>();

            total = 0;

            // For "WO", details come from t_order_bill_weixin rows with this sheet number, ordered
            // by flow_id and paged, and total comes from that query.
            if (sheetType == "WO")
            {
                var queryExp = new List<Expression<Func<t_order_bill_weixin, bool>>>();

                queryExp.Add(d => d.sheet_no == voucherNo);
                var details = Repository.Query<t_order_bill_weixin, decimal?>((queryExp), q => q.flow_id, true, pageIndex, pageSize, out total);
                var newDetails = ConvertVoucher2DetailDTO(details);
                // A null or empty conversion result leaves the list empty while total still holds
                // the query count.
                if (newDetails != null && newDetails.Count > 0)
                {
                    list.AddRange(newDetails);
                }

            }
            else
            {
                // Every other sheet type goes to the base overload, which takes no sheet type.
                list = base.ImportVoucherOrderDetails(voucherNo, pageIndex, pageSize, out total);
            }

            return list;

        }
        #endregion

    }
}
