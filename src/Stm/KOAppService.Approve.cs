/*
 * Customizes sheet approval and branch filtering for this service. Before approval, detail rows
 * with a zero real quantity are removed, and if any were removed the remaining rows are validated
 * and saved together with the removed ones before the base check runs. The master update on
 * approval lists only the approve flag, confirmer and work date. The two branch filter builders
 * add area or login-branch conditions, taken from the query parameters, to the base predicates.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class KOAppService

    {
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> updatedProperties = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>>();

            updatedProperties.Add(e => e.approve_flag);
            updatedProperties.Add(e => e.confirm_man);
            updatedProperties.Add(e => e.work_date);//20150528(日期不一致库存为负)

            return updatedProperties;
        }

        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //先去掉实盘数量为0的商品
                List<t_im_sheet_detail> list = details.Where(x => x.real_qty == 0).ToList();
                if (list != null && list.Count > 0)
                {
                    // The rows are removed by looping over the separate list built by ToList, so
                    // details is not changed while it is being enumerated.
                    foreach (t_im_sheet_detail detail in list)
                    {
                        details.Remove(detail);
                    }
                    // If every row had zero quantity, nothing is left to approve; for example,
                    // three rows that are all 0 leave a count of 0 and approval stops here.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // Validation and saving run only when at least one row was removed, so a sheet
                    // without zero rows goes straight to the base check.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, list, ref err, null))
                    {
                        return false;
                    }
                    if (!SaveUpdate(master, details, null, list, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception e)
            {
                // Any exception becomes the error text and a false result, so the caller sees the
                // failure through the return value.
                err = e.Message;
                return false;
            }
        }
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds nothing and only delegates to the base behavior.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        //生成门店选择checkbox的where条件
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {

            var result = base.CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            // A missing "loginBranchNo" key falls back to an empty string.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // For the checkbox list, the area must match the branch class exactly and
                // branch_header must be "0000".
                result.Add(e => e.branch_clsno == areaNo.Trim() && e.branch_header == "0000");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // The first four characters of branch_no must equal the login branch, so login
                    // "0012" matches branch numbers starting with "0012".
                    result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
                else
                {
                    result.Add(e => e.branch_header == "0000");
                }
            }
            return result;
        }
        //生成门店下拉框的查询表达式
        public override List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var result = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);

            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? (dynamic)queryParams["loginBranchNo"] : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? (dynamic)queryParams["tradeType"] : "";

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // The dropdown uses a prefix match on the class and leaves out branches whose
                // trade_type is "1".
                result.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000" && e.trade_type != "1");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // When tradeType is "1", no login-branch condition is added, so only the base
                    // predicates filter the dropdown.
                    if (tradeType=="1")
                    {
                    }
                    else
                    {
                        result.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    // A login branch of "0000" sees every branch with header "0000" except those
                    // with trade_type "1".
                    result.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                }
            }
            return result;
        }
    }
}
