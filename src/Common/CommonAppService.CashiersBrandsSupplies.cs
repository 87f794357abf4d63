/*
 * Lookup queries for cashiers, item brands and suppliers, each building filters over the shared
 * Repository and projecting rows into small DTOs. The cashier queries collect predicate
 * expressions in a list and pass them to Repository.Query with an oper_id sort and the paging
 * values, getting the total back through the out parameter. The brand queries either search by a
 * code fragment or read the brand tree one level at a time, with the top level further limited by
 * the operator's brand data rights when that system setting is on. The supplier query loads
 * supplier rows into memory, runs them through SupCustGrant1 with the caller's conditions, and
 * keeps only id, name and operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using System.Data;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// Returns the cashiers of one branch, narrowed by a fragment of id or name when query is
        /// not blank; query must not be null because Trim is called on it directly.
        /// </summary>
        public List<CashierDTO> QueryCashiers(string query, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            
            var cons = new List<Expression<Func<t_sys_operator, bool>>>();
            cons.Add(e => e.cashier_flag == "1");
            cons.Add(e => e.branch_no == branchNo);
            // A query of only spaces trims to empty and adds no filter, so "  " returns every
            // cashier of the branch.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Either field may contain the trimmed text, so "05" matches an id "1005" or a
                // name containing "05".
                cons.Add(e => e.oper_id.Contains(query.Trim())||e.oper_name.Contains(query.Trim()));
            }
            // All collected conditions are combined by the repository call, which also fills total
            // before the projection below runs.
            IQueryable<t_sys_operator> queryable = this.Repository.Query<t_sys_operator, string>(cons, e => e.oper_id, true, pageIndex, pageSize, out total);
            // Names are trimmed in the projection, which is only executed by ToList.
            var cashiers = queryable.Select(e => new CashierDTO
            {
                id = e.oper_id,
                name = e.oper_name.Trim()
            });
            return cashiers.ToList();
        }

        /// <summary>
        /// 根据条件取收银员列表
        /// </summary>
        /// <param name="query"></param>
        /// <param name="branchNo"></param>
        /// <param name="status">为空时不对收银员状态进行过滤</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<CashierDTO> QueryCashiers(string query, string branchNo, string status, int? pageIndex, int? pageSize, out int total)
        {

            var cons = new List<Expression<Func<t_sys_operator, bool>>>();
            cons.Add(e => e.cashier_flag == "1");
            cons.Add(e => e.branch_no == branchNo);
            // Status uses a substring match rather than equality, and a null or empty status skips
            // the filter entirely.
            if (!string.IsNullOrEmpty(status))
                cons.Add(e => e.oper_status.Contains(status));
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                cons.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }
            IQueryable<t_sys_operator> queryable = this.Repository.Query<t_sys_operator, string>(cons, e => e.oper_id, true, pageIndex, pageSize, out total);
            var cashiers = queryable.Select(e => new CashierDTO
            {
                id = e.oper_id,
                name = e.oper_name.Trim()
            });
            return cashiers.ToList();
        }
        /// <summary>
        /// 按品牌编码模糊查询品牌
        /// </summary>
        /// <param name="brandno"></param>
        /// <returns></returns>
        public List<ItemBrandDTO> QueryItemBrandsById(string brandno)
        {
            // A blank code returns null rather than an empty list, and a null brandno throws on
            // Trim.
            if (string.IsNullOrEmpty(brandno.Trim())) return null;
            // Substring match on the code, so "01" matches both "01" and "A01", ordered by
            // item_brand.
            var itemBrands = Repository.t_bd_item_brand.Where(q =>  q.item_brand.Contains(brandno.Trim())).OrderBy(q => q.item_brand);
            var result = (from q in itemBrands
                          select new ItemBrandDTO
                          {
                              id = q.item_brand,
                              name = q.item_brandname,
                              pid = q.brand_parent
                          });
            
            return result.ToList();
        }

        /// <summary>
        /// 品牌左查询
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="curOperId"></param>
        /// <returns></returns>
        public List<ItemBrandDTO> QueryItemBrands(string pid,string curOperId)
        {
            // Starts from every brand sorted by item_brand; the branches below only narrow this
            // query.
            IQueryable<t_bd_item_brand> itemBrands = Repository.Query<t_bd_item_brand, string>(e => true, e => e.item_brand, true);
            if (string.IsNullOrEmpty(pid))
            {
                // Top-level brands are those whose parent is null, blank, or the literal text
                // "NULL".
                itemBrands = itemBrands.Where(e=>e.brand_parent == null|| e.brand_parent.Trim() == ""|| e.brand_parent.Trim()=="NULL");
                if (_sysSet.UsePriceDataAuthorization())
                {
                    //查进销存授权表
                    List<DataRight> queryPriceDataRightsData = _operGrant.GetDataRights(curOperId);
                    // An empty rights list means the operator has no grants at all, so the query
                    // is forced to return nothing; a non-empty list without a brand entry leaves
                    // the brands unfiltered.
                    if (queryPriceDataRightsData.Count > 0)
                    {
                        //查询数据权限
                        DataRight rights = queryPriceDataRightsData.FirstOrDefault(e => e.dataRightType == DataRightType.品牌授权);
                        //对查询结果进行过滤
                        if (rights != null)
                        {
                            itemBrands = itemBrands.Where(e => rights.typeList.Contains(e.item_brand));
                        }
                    }
                    else { //未进行任何授权的情况
                        itemBrands = itemBrands.Where(e=>false);
                    }
                }
            }
            else {
                
                    // Child level: exact match on the parent code, and data rights are not applied
                    // here.
                    itemBrands = itemBrands.Where(e => e.brand_parent == pid);
                
            }
           
            // Rows are loaded with ToList first, so Convert runs in memory on each row.
            var result = (from q in itemBrands.ToList()
                          select Convert(q)
                          );
                              
            return result.ToList();
        }


        /// <summary>
        /// Returns suppliers, optionally narrowed to one supplier number, after the grant step in
        /// SupCustGrant1.
        /// </summary>
        public List<ItemSupplyDTO> QueryItemSupplies(string loginBranch, string CurrentOperId, bool IsAreaLogin, string supcustNo,bool isLeague, Dictionary<string,string> conditions)
        {
            BranchService branchService = new BranchService();
            var branchInfo = branchService.GetBranchInfo(loginBranch);
            bool isSupVisible = false;
            if (branchInfo != null)
            {
                isSupVisible = branchInfo.isSupVisible == "1";
            }
            // Only records flagged "S" are read, sorted by supcust_no.
            IQueryable<t_bd_supcust_info> supplyInfos = Repository.Query<t_bd_supcust_info, string>(e => e.supcust_flag == "S", e => e.supcust_no, true);
            
            // The filter compares the untrimmed supcustNo, so " 123" would not match "123"; a
            // blank or whitespace value skips it.
            if (!string.IsNullOrEmpty(supcustNo) && !string.IsNullOrWhiteSpace(supcustNo.Trim()))            
                supplyInfos = supplyInfos.Where(i => i.supcust_no.Equals(supcustNo));
            // All matching rows are loaded before projecting; the name fields for operator, sale
            // way and branch stay empty, branch_no comes from branch_grant and sup_rate from
            // discount.
            List<SupplyDTO> itemSupplies = supplyInfos.ToList().Select(s => new SupplyDTO
            {
                id = s.supcust_no,
                name = s.sup_name,
                oper_id = s.oper_id,
                oper_name = "",
                sale_way = s.sale_way,
                sale_way_name = "",
                pay_flag = s.pay_flag,                
                check_out_flag = s.check_out_flag,
                check_out_date = s.check_out_date,
                check_out_day = s.check_out_day,
                branch_no = s.branch_grant,
                branch_name = "",
                sup_rate = s.discount
            }).ToList();
            // The list returned by SupCustGrant1 replaces the loaded list, so only its rows reach
            // the result.
            itemSupplies = SupCustGrant1(conditions, itemSupplies);
            var itemSuppliesResult = (from item in itemSupplies
                                      select new ItemSupplyDTO
                                      {
                                          id = item.id,
                                          name = item.name,
                                          oper_id = item.oper_id
                                      }).ToList().Select(i => {
                                          i.name = i.name; return i; }).ToList<ItemSupplyDTO>();
            return itemSuppliesResult;
        }
    }
}
