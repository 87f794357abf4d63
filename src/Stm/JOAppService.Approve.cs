/*
 * Customizes the approval of a sheet master and its details, and builds the branch filters used by
 * branch queries. Before approval, detail rows with zero quantity are dropped; if any were
 * dropped, the remaining rows are validated and saved together with the dropped set, and then the
 * base pre-approval check runs. After approval, the returned DTO is stamped with the confirmer and
 * the master's work date and time stamp. The two branch builders extend the base filter lists
 * using the area number and the "loginBranchNo" and "tradeType" query parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entity = EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService



    {
        protected override void DealApproveReturnMasterDTO(JOMasterDTO mstDTO,
            EVMETOR.ESHOP5.Entity.t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The DTO takes its work_date and time_stamp from the master, so the caller sees the
            // values set during approval.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Names the three master columns that this approval step supplies.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            var result = new List<Expression<Func<t_im_sheet_master, object>>>();
            result.Add(e => e.approve_flag);
            result.Add(e => e.confirm_man);
            result.Add(e => e.work_date);
            return result;
        }


        protected override bool BeforeApprove(EVMETOR.ESHOP5.Entity.t_im_sheet_master master, List<EVMETOR.ESHOP5.Entity.t_im_sheet_detail>
            details, string operId, string branchNo, ref string err)
        {

            //try update
            try
            {
                // Example: if the rows have real_qty 5, 0 and 0, two rows are collected here and
                // one row is left. The caller's list is changed in place.
                var zeroDetail = details.Where(x =>x.real_qty == 0).ToList();
                if (zeroDetail != null && zeroDetail.Count > 0)
                {
                    //remove zero qty details
                    foreach (var item in zeroDetail)
                    {
                        details.Remove(item);
                    }

                    //追加一个判断，本次操作内容，都为0时，不允许保存、审核。
                    if (details.Count < 1)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    //if zero detail.validate/submit directly
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, zeroDetail, ref err))
                    {
                        return false;
                    }

                    if (!this.SaveUpdate(master, details, null, zeroDetail, null, operId, branchNo, ref err))
                    {
                        return false;
                    }

                }
                // When no rows were zero, only the base check runs.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception e)
            {
                // Any exception becomes the error text and a false result.
                err = e.Message;
                return false;
            }
        }

        protected override bool AfterApprove(EVMETOR.ESHOP5.Entity.t_im_sheet_master master, List<EVMETOR.ESHOP5.Entity.t_im_sheet_detail>
            details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }


        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var result = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // If the key is missing, the login branch number is an empty string.
            string loginBranchNo = (dynamic)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                //按区域时只查区域下的门店
                result.Add(
                    e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000"
                    );
            }

            else
            {
                //总部账套查所有本账套下的门店
                if (loginBranchNo.Trim() != "0000")
                {
                    // Example: login branch "0012" keeps branch numbers that begin with "0012".
                    result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
                else
                {
                    result.Add(e => e.branch_header == "0000"); //全账套只显示连锁类型的门店
                }

            }
           
            return result;
        }
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var result = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);

            string loginBranchNo = (dynamic)(queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "");
            string tradeType = (dynamic)(queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "");

            // Unlike the by-id builder, this one matches class numbers by prefix and also leaves
            // out trade_type "1".
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                //按区域时只查区域下的门店
                result.Add(
                    e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000"
                    && e.trade_type != "1"//库门店过滤不能出现在所有门店当中
                    );
            }

            else
            {
                //总部账套查所有本账套下的门店
                if (loginBranchNo.Trim() != "0000")
                {
                    //当当前选中为库门店时，特殊处理，直接查询指定的库门店
                    if (tradeType != "1")
                    { 
                        result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    // The head-office login sees every branch whose header is "0000", except
                    // trade_type "1".
                    result.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                }

            }

            return result;

        }
    }
}
