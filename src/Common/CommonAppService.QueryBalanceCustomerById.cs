/*
 * Queries supplier or customer classification records as paged lists, and looks up one customer by
 * code with branch-visibility and frozen-account checks. The two area queries collect filter
 * expressions, pass them with ordering and paging to Repository.Query, which also reports the
 * total, and project the page into SupplyAreaDTO items. QueryBalanceCustomerById gets candidates
 * from _cusSrv.GetCustomersLike and reads the adm_customer_type setting. When exactly one customer
 * matches, it decides visibility for the operator and branch, runs the frozen-capital check unless
 * told not to, and fills a CustomerDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 服务层代码暂时共用
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 查询供货区域接口(修正器)
        /// </summary>
        public List<SupplyAreaDTO> QuerySupplyAreas(string pid, string strQuery, int? pageIndex, int? pageSize, out int total)
        {
            // All predicates in this list go to Repository.Query together; the supplier flag "S"
            // is always included, while the text and parent filters are added only when given.
            List<System.Linq.Expressions.Expression<Func<t_bd_supcust_cls, bool>>> lstEntity = new List<System.Linq.Expressions.Expression<Func<t_bd_supcust_cls, bool>>>();

            lstEntity.Add(p => p.supcust_flag == "S");//供货商

            // strQuery must not be null, because Trim runs before the emptiness test; a
            // whitespace-only query adds no filter.
            if (!string.IsNullOrEmpty(strQuery.Trim()))
            {
                lstEntity.Add(p => p.supcust_clsno.Contains(strQuery.Trim()) || p.supcust_clsname.Contains(strQuery.Trim()));
            }

            // pid must not be null either; the parent comparison below uses pid exactly as passed,
            // untrimmed.
            if (!string.IsNullOrEmpty(pid.Trim()))
            {
                lstEntity.Add(p => p.supcust_cls_parent == pid);
            }

            // Rows are ordered by class code, and pageIndex, pageSize and the out total are handed
            // straight to the repository.
            var query = Repository.Query<t_bd_supcust_cls, string>(lstEntity, e => e.supcust_clsno, true, pageIndex, pageSize, out total);

            var query2 = from t in query
                         select new SupplyAreaDTO()
                         {
                             // An empty char array makes TrimEnd strip trailing white space, so id
                             // loses only end padding while name is trimmed on both sides.
                             id = t.supcust_clsno.TrimEnd(new char[] { }),
                             name = t.supcust_clsname.Trim()
                         };

            return query2.ToList();
        }

        /// <summary> 
        /// 取往来客户信息 编码 名称 联系人 电话 等  欠款客户等 
        /// </summary> 
        /// <param name="loginBranch">当前店店</param>  
        /// <param name="id">往来户编码</param>  
        /// <param name="custDTO">输出对象</param>  
        /// <param name="msg">错误消息</param>  
        /// <param name="balanceFlag">余额标记：ALL/NULL,不为ALL表示需校验冻结时间</param>
        /// <returns>1-成功，0-客户不存在或禁用，-1-预存款金额不足</returns>
        public int QueryBalanceCustomerById(string id, string loginBranch, string balanceFlag, string currentOperId, string currentBranchTradeType, bool isArea, string areaNo, out CustomerDTO custDTO, ref string msg)
        {
            // custDTO stays null on every path except the single-match success.
            custDTO = null;

            // A blank id returns 0 without setting msg; a null id would throw here.
            if (string.IsNullOrEmpty(id.Trim()))
                return 0;

            List<t_bd_supcust_info> lstSupcustInfo = _cusSrv.GetCustomersLike(id);
            string admCustomerType = GetSystemValByVarId("adm_customer_type", "3");

            if (lstSupcustInfo == null || lstSupcustInfo.Count <= 0)
            {
                msg = string.Format("客户【{0}】不存在！", id);
                return 0;
            }

            // Only a single match is validated; with several matches everything below is skipped.
            if (lstSupcustInfo.Count == 1)
            {
                var supcust = lstSupcustInfo.First();

                // Setting value "1" or operator "1001" bypasses the visibility check entirely.
                if (!admCustomerType.Equals("1") && currentOperId != "1001")
                {
                    Boolean flag = false;

                    if (admCustomerType.Equals("2"))
                    {
                        // In area mode the customer's other1 must name a branch whose class code
                        // starts with areaNo.
                        if (isArea)
                        {
                            var tmp = Repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no == supcust.other1.Trim() && e.branch_clsno.StartsWith(areaNo.Trim()));
                            flag = tmp == null ? false : true;
                        }
                        else
                        {
                            // Branch "0000" sees customers bound to "0000" or unbound; any other
                            // branch sees only customers bound to itself.
                            if (loginBranch == "0000")
                            {
                                flag = supcust.other1 == loginBranch || string.IsNullOrEmpty(supcust.other1);
                            }
                            else
                            {
                                flag = supcust.other1 != null && supcust.other1.Trim() == loginBranch.Trim();
                            }
                        }
                    }
                    else if (admCustomerType.Equals("3"))
                    {
                        if (isArea)
                        {
                            var tmp = Repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no == supcust.other1.Trim() && e.branch_clsno.StartsWith(areaNo.Trim()));
                            flag = tmp == null ? false : true;

                            if (!flag)
                            {
                                // Fallback for area mode: the same code as an unbound "C" record
                                // with order_flag "0" still counts as visible.
                                var tmptwo = Repository.t_bd_supcust_info.Where(e => e.supcust_flag == "C" && e.supcust_no == supcust.supcust_no
                                    && e.supcust_no.Trim() != string.Empty
                                    && e.order_flag.Equals("0")
                                    && (e.other1 == null || e.other1.Trim() == "")//如果与门店归属绑定，门店归属不为空后则不允许提货
                                    ).FirstOrDefault();
                                flag = tmptwo == null ? false : true;
                            }
                        }
                        else
                        {
                            // Mode 3 without area: visible when bound to the login branch,
                            // unbound, or bound to "0000".
                            flag = (supcust.other1 == loginBranch || string.IsNullOrEmpty(supcust.other1) || supcust.other1 == "0000");
                        }
                    }

                    // Any setting other than "1", "2" or "3" leaves flag false, so such operators
                    // get the not-found message.
                    if (!flag)
                    {
                        msg = string.Format("客户【{0}】不存在！", id);
                        return 0;
                    }
                }

                // Only balanceFlag equal to "ALL" after trimming skips the frozen check; null,
                // empty or any other value runs it.
                if (!string.IsNullOrEmpty(balanceFlag) && !string.IsNullOrWhiteSpace(balanceFlag.Trim()) && balanceFlag.Trim() == "ALL")
                {

                }
                else
                {
                    // A frozen account returns 0 with a message naming the stored customer code
                    // rather than the typed id.
                    if (_cusSrv.CheckIsFrozenCapital(supcust))
                    {
                        msg = string.Format("客户【{0}】已被冻结账款，禁止发生任何业务！", supcust.supcust_no);
                        return 0;
                    }
                }

                custDTO = new CustomerDTO
                {
                    id = supcust.supcust_no,
                    name = supcust.sup_name,
                    tel = supcust.sup_tel,
                    pay_flag = supcust.pay_flag,
                    credit_amt = supcust.credit_amt,
                    check_out_flag = supcust.check_out_flag,
                    check_out_date = supcust.check_out_date,
                    check_out_day = supcust.check_out_day,
                    oper_id = supcust.oper_id
                };

                return 1;
            }

            // Reached only with two or more matches: returns that count, for example 3, with
            // custDTO null and msg unchanged.
            return lstSupcustInfo.Count();
        }

        #region--销售收款

        /// <summary>
        /// 查询客户分类接口(修正器)
        /// </summary>
        public List<SupplyAreaDTO> QueryCustomerAreas(string pid, string strQuery, int? pageIndex, int? pageSize, out int total)
        {

            // Same construction as QuerySupplyAreas, differing only in the "C" flag that selects
            // customer classes.
            List<System.Linq.Expressions.Expression<Func<t_bd_supcust_cls, bool>>> lstEntity = new List<System.Linq.Expressions.Expression<Func<t_bd_supcust_cls, bool>>>();

            lstEntity.Add(p => p.supcust_flag == "C");//往来客户

            if (!string.IsNullOrEmpty(strQuery.Trim()))
            {
                lstEntity.Add(p => p.supcust_clsno.Contains(strQuery.Trim()) || p.supcust_clsname.Contains(strQuery.Trim()));
            }

            if (!string.IsNullOrEmpty(pid.Trim()))
            {
                lstEntity.Add(p => p.supcust_cls_parent == pid);
            }

            var query = Repository.Query<t_bd_supcust_cls, string>(lstEntity, e => e.supcust_clsno, true, pageIndex, pageSize, out total);

            var query2 = from t in query
                         select new SupplyAreaDTO()
                         {
                             // As above, TrimEnd with no characters strips trailing white space
                             // only.
                             id = t.supcust_clsno.TrimEnd(new char[] { }),
                             name = t.supcust_clsname.Trim()
                         };

            return query2.ToList();
        }

        #endregion

    }
}
