/*
 * Supplies the sheet-specific hooks for approving a t_im_sheet_master with its detail lines, and
 * the filters for which t_bd_branch_info rows can be chosen. Before approval, detail lines with
 * zero real quantity are removed and saved. The master and the pruned detail list are then handed
 * to the base approval. The branch filters extend whatever expression list the base methods
 * return, picking one of three conditions from the area flag, the area code and the login branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.AutoMapper;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class TGAppService
    {
        #region 审核&明细审核数据查询
        /// <summary>
        /// Builds a fresh list on each call, selecting approve_flag, confirm_man and work_date as
        /// the master properties for the base approval.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> result = new List<Expression<Func<t_im_sheet_master, object>>>();
            result.Add(e => e.approve_flag);
            result.Add(e => e.confirm_man);
            result.Add(e => e.work_date);
            return result;
        }
        #endregion

        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Collects lines whose real_qty is exactly 0. For example, quantities 5, 0 and 2
                // leave two lines in details, and the 0 line goes into dataList as the set to
                // delete.
                var dataList = details.Where(x => x.real_qty == 0).ToList();
                if (dataList != null && dataList.Count > 0)
                {
                    foreach (var item in dataList)
                    {
                        details.Remove(item);
                    }
                    // If every line had quantity 0, nothing is left to approve, so the approval
                    // fails with the message asking for quantities to be entered.
                    if (!(details.Count > 0))
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    //清除原有商品，再重新插入
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, dataList, ref err, null))
                    {
                        return false;
                    }
                    // The pruned lines and the removed ones are validated and saved before the
                    // base approval runs, so approval works on the stored, pruned sheet.
                    if (!this.SaveUpdate(master, details, null, dataList, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                // Reached when no line had quantity 0, or when the prune was validated and saved.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes the error text and a false result instead of propagating.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #region 门店查询 t_bd_branch_info
        /// <summary>
        /// 按区域或登录门店查询门店
        /// </summary>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> where = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // A missing loginBranchNo key yields an empty string, which is not "0000" and so takes
            // the prefix branch below.
            string loginBranchNo = (string)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");

            // With an area, branches must have exactly that class number and header "0000".
            // Otherwise a non-"0000" login such as "0012" matches branch_no values starting with
            // "0012", and a "0000" login matches every branch with header "0000".
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                where.Add(e => e.branch_clsno == areaNo.Trim() &&
                e.branch_header == "0000");
            else if (loginBranchNo.Trim() != "0000")
                where.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
            else
                where.Add(e => e.branch_header == "0000");
            return where;
        }
        /// <summary>
        /// 初始化门店
        /// </summary>
        public override List<System.Linq.Expressions.Expression<System.Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var where = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string loginBranchNo = (string)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");
            string tradeType = (string)(queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "");
            // Unlike the lookup above, the area match is by class-number prefix, and branches with
            // trade_type "1" are excluded.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                where.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) &&
                e.branch_header == "0000" &&
                e.trade_type != "1");
            else if (loginBranchNo.Trim() != "0000")
            {
                // When tradeType is "1", meaning directly operated, no filter is added, so only
                // the base conditions apply.
                if (tradeType == "1") //直营
                {
                }
                else
                {
                    where.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            else
                where.Add(e => e.branch_header == "0000" &&
                e.trade_type != "1");
            return where;
        }
        #endregion
    }
}
