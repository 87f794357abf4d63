/*
 * Resolves a typed-in code or name to one supplier or supplier-or-customer record for lookup
 * input, and lists customer area classes page by page. Each single-record lookup narrows the
 * candidates with flag filters and returns 0 with a message when none qualify. It returns 1 after
 * filling the DTO when exactly one candidate remains or a preferred one is found. Otherwise it
 * returns the candidate count so the caller can offer a choice. Both supplier lookups hand the
 * chosen record to DealRelativeSupplyInfo after copying the basic fields, so salesperson and
 * distribution-mode details are added last.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;


namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共服务应用实现
    /// </summary>
    public partial class CommonAppService
    {
        #region 供应商
        /// <summary>
        /// Pages the supplier/customer classes whose supcust_flag is "C", sorted by class number,
        /// and total receives the overall match count from Repository.Query; query must be non-null
        /// because it is trimmed before being tested.
        /// </summary>
        public List<BranchAreaDTO> QueryCusAreas(string query, int? pageIndex, int? pageSize, out int total)
        {
            // The list always holds the class flag filter and gains the text filter only when the
            // trimmed query is non-empty; the text filter matches either class number or class
            // name.
            var exps = new List<System.Linq.Expressions.Expression<Func<t_bd_supcust_cls, bool>>>();
            System.Linq.Expressions.Expression<Func<t_bd_supcust_cls, bool>> exp = e => e.supcust_flag == "C";
            exps.Add(exp);
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                System.Linq.Expressions.Expression<Func<t_bd_supcust_cls, bool>> exp2 = p => p.supcust_clsno.Contains(query.Trim()) || p.supcust_clsname.Contains(query.Trim());
                exps.Add(exp2);
            }
            var query1 = Repository.Query<t_bd_supcust_cls, string>(exps, e => e.supcust_clsno, true, pageIndex, pageSize, out total);
            // Ids and names are trimmed, so a padded class number such as "01  " is returned as
            // "01".
            var query2 = query1.Select(t => new BranchAreaDTO()
            {
                id = t.supcust_clsno.Trim(),
                name = t.supcust_clsname.Trim()
            });
            var area_list = query2.ToList();
            return area_list;
        }

        /// <summary>
        /// Looks up suppliers by a fuzzy match on id and optionally keeps only one sale way. It
        /// then keeps rows that are either settling suppliers (pay_flag "1", supcust_flag "S") or
        /// auto-created branch records (supcust_flag "B", autocreate_flag "1").
        /// </summary>
        public int QueryBalanceSupplyById(string id, string saleWay, string balanceFlag, string currentBranchNo, out SupplyDTO supDTO, ref string msg)
        {
            supDTO = null;
            if (string.IsNullOrEmpty(id.Trim()))
                return 0;
            var sups = _supSrv.GetSuppliesLike(id);
            // With saleWay "S", rows with sale_way "C" are removed first and then only rows whose
            // sale_way equals "S" are kept. An empty saleWay skips both filters.
            if (!string.IsNullOrEmpty(saleWay.Trim()))
            {
                if (saleWay.Trim() != "C")
                {
                    sups = sups.Where(e => !"C".Equals(e.sale_way)).ToList();
                }
                sups = sups.Where(e => saleWay.Trim().Equals(e.sale_way)).ToList();
            }
            if (sups == null || sups.Count == 0)
            {
                msg = string.Format("供应商【{0}】不存在！", id);
                return 0;
            }
            // This second filter gets its own message, so a caller can tell "no such supplier"
            // apart from "found, but not eligible".
            sups = sups.Where(e => (e.pay_flag == "1" && e.supcust_flag == "S") || (e.supcust_flag == "B" && e.autocreate_flag == "1")).ToList();
            var supss = sups;
            if (supss.Count == 0) {
                msg = "没有符合条件的供应商！";
                return 0;
            }
            bool isSupVisible = true;
            #region 如果不是总店，调配则必须要供应商对应分公司和总店可见
            if (currentBranchNo != "" && currentBranchNo != "0000")
            {
                var supVisible = Repository.t_bd_branch_info.Where(e => e.isSupVisible == "1" && e.branch_no == currentBranchNo).Count();
                if (!(supVisible > 0))
                {
                    isSupVisible = false;
                }
            }
            #endregion
            supDTO = new SupplyDTO();
            if (supss.Count == 1)
            {
                var sup = supss.First();
                // Passing balanceFlag "ALL" skips the frozen-capital check. Any other value stops
                // a frozen supplier with return 0 and a message. The check runs only on this
                // single-candidate path.
                if (!string.IsNullOrEmpty(balanceFlag) && !string.IsNullOrWhiteSpace(balanceFlag.Trim()) && balanceFlag.Trim() == "ALL")
                {
                    // 资金平衡统计
                }
                else
                {
                    if (_supSrv.CheckIsFrozenCapital(sup))
                    {
                        msg = string.Format("供应商【{0}】已被冻结账款，禁止发生任何业务！", sup.supcust_no);
                        return 0;
                    }
                }
                
                supDTO.id = sup.supcust_no;
                supDTO.name = sup.sup_name;
                supDTO.pay_flag = sup.pay_flag;
                supDTO.check_out_flag = sup.check_out_flag;
                supDTO.check_out_date = sup.check_out_date;
                supDTO.check_out_day = sup.check_out_day;
                supDTO.sup_addr = sup.sup_addr;
                supDTO.sup_tax_no = sup.sup_tax_no;
                supDTO.sup_acct_back = sup.sup_acct_back;
                supDTO.sup_acct_no = sup.sup_acct_no;
                supDTO.sup_tel = sup.sup_tel;
                supDTO.sup_fax = sup.sup_fax;
                // The payment way is read from the other2 column.
                supDTO.pay_way = sup.other2;
                supDTO.backup_amt = sup.backup_amt;
                DealRelativeSupplyInfo(sup, supDTO);
                return 1;
            }

            // 供应商就条优
            var sup1 = supss.FirstOrDefault(e => e.supcust_flag == "S" && e.pay_flag == "1" && e.sale_way == "S");
            // When several candidates remain, the first one with supplier flag "S", pay_flag "1"
            // and sale_way "S" is taken as the preferred match and returned as if it were unique.
            if (sup1 != null)
            {
                supDTO.id = sup1.supcust_no;
                supDTO.name = sup1.sup_name;
                supDTO.pay_flag = sup1.pay_flag;
                supDTO.check_out_flag = sup1.check_out_flag;
                supDTO.check_out_date = sup1.check_out_date;
                supDTO.check_out_day = sup1.check_out_day;
                supDTO.sup_addr = sup1.sup_addr;
                supDTO.sup_tax_no = sup1.sup_tax_no;
                supDTO.sup_acct_back = sup1.sup_acct_back;
                supDTO.sup_acct_no = sup1.sup_acct_no;
                supDTO.sup_tel = sup1.sup_tel;
                supDTO.sup_fax = sup1.sup_fax;
                supDTO.pay_way = sup1.other2;
                supDTO.backup_amt = sup1.backup_amt;
                DealRelativeSupplyInfo(sup1, supDTO);
                return 1;
            }

            // Reached only with two or more candidates and no preferred one, for example 3. supDTO
            // is then a new, empty SupplyDTO rather than null.
            return supss.Count;
        }

        /// <summary>
        /// Searches only suppliers (flag "S") whose number, name or sub_no contains the trimmed id,
        /// and drops those whose business is frozen. conditions must be non-null because it is read
        /// directly.
        /// </summary>
        public int QuerySupplyById(string id, string currentBranchNo, out SupplyDTO supDTO, ref string msg, Dictionary<string, string> conditions)
        {
            supDTO = null;
            if (string.IsNullOrEmpty(id.Trim()))
                return 0;
            var sups = Repository.t_bd_supcust_info.Where(e => e.supcust_flag == "S" && (e.supcust_no.Contains(id.Trim()) || e.sup_name.Contains(id.Trim()) || e.sub_no.Contains(id.Trim())));
            if (!sups.Any())
            {
                msg = string.Format("供应商【{0}】不存在！", id);
                return 0;
            }
            var supList = new List<t_bd_supcust_info>();
            // Materialising the query first lets the frozen-business filter run in memory through
            // the service call.
            supList.AddRange(sups.ToArray());


            var sups2 = supList.Where(e => !_supSrv.CheckIsFrozenBussiness(e)).ToList();
            if (sups2.Count == 0) {
                msg = "没有符合条件的供应商！";
                return 0;
            }
            // The real name is shown only when conditions carries "IsSupVisible" and it parses as
            // true. Without the key, the name is masked as "****".
            var isSupVisible = conditions.ContainsKey("IsSupVisible") ? bool.Parse((conditions["IsSupVisible"]).TryStr("false")) : false;
            supDTO = new SupplyDTO();
            if (sups2.Count == 1)
            {
                var sup = sups2.First();
                if (_supSrv.CheckIsFrozenBussiness(sup))
                {
                    msg = string.Format("供应商【{0}】已被冻结业务，禁止发生任何业务！", sup.supcust_no);
                    return 0;
                }
                supDTO.id = sup.supcust_no;
                supDTO.name = isSupVisible ? sup.sup_name : "****";
                supDTO.pay_flag = sup.pay_flag;
                supDTO.check_out_flag = sup.check_out_flag;
                supDTO.check_out_date = sup.check_out_date;
                supDTO.check_out_day = sup.check_out_day;
                DealRelativeSupplyInfo(sup, supDTO);
                return 1;
            }

            // 供应商就条优
            var sup1 = sups2.FirstOrDefault(e => e.supcust_flag == "S" && e.pay_flag == "1" && e.sale_way == "S");
            if (sup1 != null)
            {
                supDTO.id = sup1.supcust_no;
                supDTO.name = isSupVisible ? sup1.sup_name : "****";
                supDTO.pay_flag = sup1.pay_flag;
                supDTO.check_out_flag = sup1.check_out_flag;
                supDTO.check_out_date = sup1.check_out_date;
                supDTO.check_out_day = sup1.check_out_day;
                DealRelativeSupplyInfo(sup1, supDTO);
                return 1;
            }

            return sups2.Count;
        }

        /// <summary>
        /// Looks up suppliers and customers together through a SupplyService instance created here.
        /// Only id, name and a Chinese type label are filled.
        /// </summary>
        public int QuerySupplyCustomerById(string id, out SupplyCustomerDTO supDTO, ref string msg)
        {
            supDTO = null;
            if (string.IsNullOrEmpty(id.Trim()))
                return 0;
            var sups = new EVMETOR.ESHOP5.Domain.Pur.Implement.SupplyService().GetSuppliesCustomers(id);
            if (sups == null || sups.Count == 0)
            {
                msg = string.Format("供应商或客户【{0}】不存在！", id);
                return 0;
            }
            supDTO = new SupplyCustomerDTO();
            if (sups.Count == 1)
            {
                var sup = sups.First();
                supDTO.id = sup.supcust_no;
                supDTO.name = sup.sup_name;
                // Flag "S" is labelled as supplier, and every other flag as customer.
                supDTO.flag = sup.supcust_flag == "S" ? "供应商" : "客户";
                return 1;
            }

            // 供应商就条优
            var sup1 = sups.FirstOrDefault(e => e.supcust_flag == "S");
            // With several matches, the first supplier is preferred over customers. If the matches
            // are all customers, the count is returned and supDTO stays empty.
            if (sup1 != null)
            {
                supDTO.id = sup1.supcust_no;
                supDTO.name = sup1.sup_name;
                supDTO.flag = sup1.supcust_flag == "S" ? "供应商" : "客户";
                return 1;
            }

            return sups.Count;
        }
        #endregion


        /// <summary>
        /// 处理供应商相关信息，如业务员、配送方式
        /// </summary>
        private void DealRelativeSupplyInfo(t_bd_supcust_info sup, SupplyDTO supDTO)
        {
            // 业务员信息
            if (sup.oper_id != null && !string.IsNullOrEmpty(sup.oper_id.Trim()))
            {
                // The salesperson is copied only when CheckIsBlockUp reports the operator as not
                // blocked. Otherwise oper_id and oper_name stay unset.
                var oper = _operSrv.GetOperator(sup.oper_id);
                if (!_operSrv.CheckIsBlockUp(oper))
                {
                    supDTO.oper_id = oper.oper_id;
                    supDTO.oper_name = oper.oper_name;
                }
            }
            if (!string.IsNullOrEmpty(sup.sale_way))
            {
                supDTO.sale_way = sup.sale_way;
                // The display name comes from the distribution-mode code list, matched on
                // code_code. If no code matches, sale_way is still set but sale_way_name is left
                // empty.
                var saleWays = _bcSrv.GetSupplyDistModes();
                var sw = saleWays.FirstOrDefault(e => e.code_code == sup.sale_way);
                if (sw != null)
                {
                    supDTO.sale_way_name = sw.code_name;
                }

            }
        }
    }
}
