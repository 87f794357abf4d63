/*
 * Looks up a customer by a partial number and builds a CustomerDTO for order entry when exactly
 * one match is found. The matching customer's other1 value is checked against the caller's branch
 * or area, according to the "adm_customer_type" system setting. The customer is then checked for
 * frozen business, and the handling operator's name is resolved. The return value carries the
 * outcome: 0 for no usable customer (msg set, except for blank input), 1 for success with custDTO
 * filled, or the match count when several customers match.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Data.Entity;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公用应用服务
    /// </summary>
    public partial class CommonAppService
    {
        #region 客户相关

        /// <summary>
        /// 根据客户编号查询客户（客户所属机构或所在地区，用于发单输入客户编号）
        /// 参数说明：isArea - true 表示机构类型是地区
        /// </summary>
        public int QueryCustomerById(string id, string operId, string loginBranch, bool isArea, string b_branch, string areaNo,
            out CustomerDTO custDTO, ref string msg)
        {
            // custDTO is reset first, so every return other than 1 leaves it null.
            custDTO = null;
            // A blank or whitespace id returns 0 without setting msg.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return 0;
            }
            List<t_bd_supcust_info> custList;
            custList =  _cusSrv.GetCustomersLike(id);
            string privConfig = GetSystemValByVarId("adm_customer_type", "3");
            // Only the first four characters of b_branch are compared, and anything shorter counts
            // as no branch; for example "12345678" becomes "1234", and "12" becomes "".
            b_branch = (String.IsNullOrEmpty(b_branch) || b_branch.Length < 4) ? "" : b_branch.Substring(0, 4);
            if (custList == null || custList.Count == 0)
            {
                msg = string.Format("客户【{0}】不存在！", id);
                return 0;
            }
            else if (custList.Count == 1)
            {
                var cusp = custList.First();
                // Operator "1001" and setting "1" skip the ownership check. Any other setting
                // except "2" or "3" leaves result false, so the customer is rejected.
                if (operId != "1001" && privConfig != "1")
                {
                    bool result = false;
                    if (privConfig == "2") //所属人类型：机构
                    {
                        if (isArea)
                        {
                            if (String.IsNullOrEmpty(b_branch))
                            {
                                // With no branch given, the customer passes only if its other1
                                // names a branch whose branch_clsno starts with the area number.
                                var branch = Repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no == cusp.other1.Trim()
                                    && e.branch_clsno.StartsWith(areaNo.Trim()));
                                result = (branch == null) ? false : true;
                            }
                            else
                            {
                                result = (cusp.other1 != null && cusp.other1.Trim() == b_branch.Trim()) ? true : false;
                            }
                        }
                        else
                        {
                            if (loginBranch == "0000") //管理部门 机构等于自己所属地区，或者为所有机构
                            {
                                // This compares other1 with b_branch without trimming, unlike the
                                // other branches. A customer with an empty other1 is accepted
                                // here.
                                result = (cusp.other1 == b_branch || string.IsNullOrEmpty(cusp.other1)) ? true : false;
                            }
                            else//特殊权限 如相同机构客户录入
                            {
                                // A null other1 is rejected instead of being trimmed.
                                result = (cusp.other1 != null && cusp.other1.Trim() == b_branch.Trim()) ? true : false;
                            }
                        }
                    }
                    else if (privConfig == "3") //所属人类型：当前用户归属机构
                    {
                        if (isArea)
                        {
                            if (String.IsNullOrEmpty(b_branch))
                            {
                                // Builds the set of branches in the area, plus "0000", whose
                                // trade_type is not "1" and whose branch_header is "0000". The
                                // query runs only when Any is evaluated below.
                                var branches = Repository.t_bd_branch_info
                                .Where(e => (e.branch_clsno.StartsWith(areaNo.Trim()) || e.branch_no == "0000")
                                    && e.trade_type != "1" && e.branch_header == "0000");
                                // Customers with no owning branch are accepted before the set is
                                // queried. The || stops evaluation, so other1 is never trimmed
                                // while null.
                                result = string.IsNullOrEmpty(cusp.other1)
                                    || branches.Any(e => e.branch_no == cusp.other1.Trim());
                            }
                            else
                            {
                                result = (string.IsNullOrEmpty(cusp.other1) || cusp.other1.Trim() == b_branch.Trim()) //特殊权限 如相同机构客户录入
                                || (cusp.other1 == "0000"); //地区
                            }
                        }
                        else
                        {
                            // Every path below accepts the same customers: those owned by the
                            // login branch, those with no owner, or those owned by "0000". This
                            // holds whatever the branch's trade_type or header is, and also when
                            // the branch is not found.
                            var branch = Repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no == loginBranch);
                            if (branch != null)
                            {
                                if (branch.trade_type == "1") //地区
                                {
                                    result = (cusp.other1 == loginBranch || string.IsNullOrEmpty(cusp.other1))
                                    || (cusp.other1 == "0000"); //地区
                                }
                                else //门店
                                {
                                    if (branch.branch_header != "0000") //加盟店
                                        result = (cusp.other1 == loginBranch || string.IsNullOrEmpty(cusp.other1))
                                        || (cusp.other1 == "0000"); //地区
                                    else //直营店
                                        result = (cusp.other1 == loginBranch || string.IsNullOrEmpty(cusp.other1))
                                        || (cusp.other1 == "0000"); //地区
                                }

                            }
                            else
                            {
                                result = (cusp.other1 == loginBranch || string.IsNullOrEmpty(cusp.other1))
                                || (cusp.other1 == "0000"); //地区
                            }
                        }
                    }

                    // A rejected customer gets the same "does not exist" message as a missing one,
                    // so the caller cannot tell the two cases apart.
                    if (!result)
                    {
                        msg = string.Format("客户【{0}】不存在！", id);
                        return 0;
                    }
                }

                // The frozen check runs only after the ownership check has passed.
                if (_cusSrv.CheckIsFrozenBussiness(cusp))
                {
                    msg = string.Format("客户【{0}】已被冻结业务，禁止发生任何业务！", cusp.supcust_no);
                    return 0;
                }

                // Falls back to the raw oper_id when no operator record is found.
                string operName = cusp.oper_id; //经办人姓名名
                var oper = _operSrv.GetOperator(cusp.oper_id); //经办人
                if (oper != null)
                    operName = oper.oper_name;

                custDTO = new CustomerDTO
                {
                    id = cusp.supcust_no,
                    name = cusp.sup_name,
                    tel = cusp.sup_tel,
                    pay_flag = cusp.pay_flag,
                    credit_amt = cusp.credit_amt,
                    check_out_flag = cusp.check_out_flag,
                    check_out_date = cusp.check_out_date,
                    check_out_day = cusp.check_out_day,
                    oper_id = cusp.oper_id,
                    oper_name = operName,
                    discount = cusp.discount
                };

                return 1;
            }
            else
                return custList.Count();
        }

        #endregion
    }
}
