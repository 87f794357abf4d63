/*
 * Builds a paged list of "DI" sheet master records for one destination branch, filtered by
 * sheet-number text, supplier code, a date range and, for operators other than "1001", the set of
 * branches the login may see. Each filter is added as an expression to a predicate list that
 * Repository.Query applies together, ordered by sheet_no, before Convert2DISheetNoDTO shapes the
 * rows. The GetValidQueryableItems override separately narrows item queries by status and stock
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Transactions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购退货
    /// </summary>
    public partial class ROAppService
    {

        #region 自定义-单据查询

        /// <summary>
        /// 采购退货
        /// </summary>
        /// <returns></returns>
        public virtual List<object> QueryDISheetNoList(string d_branch, string CurrentOperId, string CurrentBranchNo, string tradeType, bool IsAreaLogin, string CurrentAreaNo, string query, string supplyNo, string beginDate, string endDate, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_im_sheet_master, bool>>> predicates = new List<Expression<Func<t_im_sheet_master, bool>>>();
            predicates.Add(m => m.trans_no == "DI");
            predicates.Add(m => m.d_branch_no == d_branch);
            // query, supplyNo, beginDate and endDate must be non-null, because each is trimmed
            // before its emptiness check; an empty or blank value skips that filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(supplyNo.Trim()))
            {
                // A value starting with a bracket is read as an exact code: "[S001]Acme" has ']'
                // at index 5, so Substring(1, 4) gives "S001". Any other text matches supplier
                // codes containing it.
                if (supplyNo.IndexOf('[') == 0 && supplyNo.Contains('[') && supplyNo.Contains(']'))
                {
                    supplyNo = supplyNo.Substring(1, supplyNo.IndexOf(']') - 1);
                    predicates.Add(t => t.supcust_no == supplyNo);
                }
                else
                {
                    predicates.Add(t => t.supcust_no.Contains(supplyNo));
                }
            }
            if (!string.IsNullOrEmpty(beginDate.Trim()))
            {
                // Convert.ToDateTime throws on text it cannot parse.
                DateTime begin = Convert.ToDateTime(beginDate);
                predicates.Add(t => t.work_date >= begin);
            }
            if (!string.IsNullOrEmpty(endDate.Trim()))
            {
                DateTime end = Convert.ToDateTime(endDate);
                // A date-only end at midnight is moved to 23:59:59 of the same day, so records
                // later that day still match.
                end = end.AddHours(23);
                end = end.AddMinutes(59);
                end = end.AddSeconds(59);
                predicates.Add(t => t.work_date <= end);
            }
            // Operator "1001" skips the branch restriction and sees every branch.
            if (CurrentOperId != "1001")
            {
                #region 零售企业，按登录人所属门店确定可查询的门店
                var bi = GetBranchInfo(CurrentBranchNo);
                var IsHeader = false;
                List<string> lstBranchs = new List<string>();//定义门店集合存储符合条件的门店
                if (bi != null)
                {
                    // The login branch counts as a header when its trade_type is "1" or it has a
                    // branch_header other than "0000".
                    IsHeader = bi.trade_type == "1" || bi.branch_header != "0000"; //判断登录人所属门店是否为中心门店
                    EvmetorRepository rep = new EvmetorRepository();
                    IQueryable<t_bd_branch_info> queryables = rep.t_bd_branch_info.AsQueryable();
                    List<string> b_ist = new List<string>();
                    if (IsHeader)
                    {
                        //如果所属门店是中心门店，则查询本店及所管理的门店
                        b_ist = queryables.Where(x => x.branch_no.Trim().StartsWith(CurrentBranchNo.Trim()) || x.branch_header.Trim().StartsWith(CurrentBranchNo.Trim())).Select(x => x.branch_no).ToList();
                    }
                    else
                    {
                        //如果登录人所属门店为非中心门店,登录人为分公司登录，则查询所属区域下的非中心门店
                        if (IsAreaLogin)
                        {
                            b_ist = queryables.Where(x => (x.branch_clsno.Trim().StartsWith(CurrentAreaNo) && x.branch_header == "0000")).Select(x => x.branch_no).ToList();
                        }
                        else
                        {
                            //如果登录人所属门店为非中心门店,是门店登录，则查询非中心门店
                            b_ist = queryables.Where(x => (x.branch_header == "0000" && x.trade_type != "1")).Select(x => x.branch_no).ToList();
                        }
                    }
                    // DefaultIfEmpty("") turns an empty result into a one-element list. If bi is
                    // null, lstBranchs stays empty and the predicate below matches no record.
                    lstBranchs = b_ist != null ? b_ist.DefaultIfEmpty("").ToList() : new List<string>();
                }
                #endregion
                // This is combined with the d_branch filter, so rows come back only if d_branch is
                // among the allowed branches.
                predicates.Add(t => lstBranchs.Contains(t.d_branch_no));
            }
            // Only order_status "0" or "1" is kept.
            predicates.Add(m => m.order_status == "0" || m.order_status == "1");

            // total is set by the repository call, and pageIndex and pageSize are passed through
            // unchanged.
            var growingItems = Repository.Query<t_im_sheet_master, string>(predicates, m => m.sheet_no, false, pageIndex, pageSize, out total);
            List<object> result = Convert2DISheetNoDTO(growingItems);
            return result;
        }
        #endregion

        #region 系统设置















        #endregion

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Each Where is chained, so an item must pass all three: status "1", stocked or
            // combined, and sale_flag not "2".
            items = items.Where(e => e.status == "1");//需判断是否有效
            items = items.Where(e => e.item_stock == "1" || e.combine_sta == "1");//需要进货或进组合品
            items = items.Where(e => e.sale_flag != "2");//需判断是否允许进货
            return items;

        }
    }
}
