/*
 * Builds a list of voucher numbers for a branch by choosing a branch filter, running it against
 * two voucher sources, ordering the result, then trimming it by age. When the goods-open-branch
 * setting is on, the whole request goes to the warehouse variant. Otherwise the filter depends on
 * three things: whether the caller is branch "0000", the area and GarritixInOut flags, and the
 * optional branch_no and d_branch_no arguments. The chosen query is ordered in the database,
 * materialized, re-sorted in memory by SortSheetNoListDY, and finally cut to the in_sheet_day
 * window.
 */
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    using AutoMapper;
    using Common;
    using Domain.Admin.Contract;
    using Domain.Admin.Implement;
    using Entity;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;
    using Quartz;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Web;

    public partial class DOAppService
    {
        /// <summary>
        /// Lists voucher numbers from two sources merged with Union, so a row present in both
        /// appears once. Branch filters depend on the current branch, area mode and the GarritixInOut
        /// settings. branch_no and d_branch_no must not be null on the "0000" non-area path.
        /// </summary>
        public List<DOVoucherNoDTO> QuerySheetNoListForDY(string tradeType, string curBranchNo, bool isArea, string areaNo
                    , string query, Expression<Func<DOVoucherNoDTO, object>> orderBy, bool asc
                    , int? pageIndex, int? pageSize
                    , string branch_no, string d_branch_no
                    , out int total, string sort = null)
        {
            // The out parameter must be assigned before any return; on the non-warehouse path it
            // stays 0 rather than holding the row count.
            total = 0;

            // Only the warehouse variant fills total itself, and branch_no and d_branch_no are not
            // passed to it, so those filters have no effect on that path.
            if (_doSetSrv.NeedGoodOpenBranch())
            {
                return this.QuerySheetNoListForDYOnWareHouse(tradeType, curBranchNo, isArea, areaNo, query, orderBy, asc, pageIndex, pageSize, out total, sort);
            }

            IQueryable<DOVoucherNoDTO> iQueryable;

            iQueryable = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo).Union(imVoucherNoIQueryable(query).Where(t => t.d_branch_no == curBranchNo));

            if (curBranchNo == "0000")
            {
                if (isArea)
                {
                    if (AreaGarritixInOut)
                    {
                        iQueryable = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo).Union(imVoucherNoIQueryable(query).Where(t => t.branch_no == curBranchNo));
                    }
                    else
                    {
                        IOperGrantService ogSer = new OperGrantService();
                        List<string> branchNoList = ogSer.GetGrantBranch1(string.Empty, curBranchNo, isArea, areaNo, "0").GrantBranchNoList();
                        iQueryable = imVoucherNoPQueryable(query).Where(t => branchNoList.Contains(t.d_branch_no)).Union(imVoucherNoIQueryable(query).Where(t => branchNoList.Contains(t.branch_no)));
                    }
                }
                else
                {
                    if (GarritixInOut)
                    {
                        IOperGrantService ogSer = new OperGrantService();
                        List<string> branchNoList = ogSer.GetGrantBranch1(string.Empty, curBranchNo, isArea, areaNo, "0").GrantBranchNoList();
                        // Keeps only the first four characters, so "000102" becomes "0001";
                        // d_branch_no is not shortened. A null branch_no throws here.
                        branch_no = branch_no.Length > 4 ? branch_no.Substring(0, 4) : branch_no;
                        // The arguments cross over: the caller's branch_no is compared with the
                        // row's d_branch_no, and the caller's d_branch_no with the row's
                        // branch_no. Which of the four cases runs depends on which of the two is
                        // non-empty.
                        if (branch_no != "" && d_branch_no != "")
                        {
                            iQueryable = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == branch_no && t.branch_no == d_branch_no).Union(imVoucherNoIQueryable(query).Where(t => t.d_branch_no == branch_no && t.branch_no == d_branch_no));
                        }
                        else if (branch_no != "" && d_branch_no == "")
                        {
                            iQueryable = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == branch_no).Union(imVoucherNoIQueryable(query).Where(t => t.d_branch_no == branch_no));
                        }
                        else if (branch_no == "" && d_branch_no != "")
                        {
                            iQueryable = imVoucherNoPQueryable(query).Where(t => t.branch_no == d_branch_no).Union(imVoucherNoIQueryable(query).Where(t => t.branch_no == d_branch_no));
                        }
                        else
                        {
                            // With both arguments empty, this fallback uses the granted list
                            // rather than the current branch.
                            iQueryable = imVoucherNoPQueryable(query).Where(t => branchNoList.Contains(t.d_branch_no)).Union(imVoucherNoIQueryable(query).Where(t => branchNoList.Contains(t.branch_no)));
                        }
                    }
                    else
                    {
                        // Same four-character truncation and crossed matching as above, but no
                        // granted list is fetched on this path.
                        branch_no = branch_no.Length > 4 ? branch_no.Substring(0, 4) : branch_no;
                        if (branch_no != "" && d_branch_no != "")
                        {
                            iQueryable = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == branch_no && t.branch_no == d_branch_no).Union(imVoucherNoIQueryable(query).Where(t => t.d_branch_no == branch_no && t.branch_no == d_branch_no));
                        }
                        else if (branch_no != "" && d_branch_no == "")
                        {
                            iQueryable = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == branch_no).Union(imVoucherNoIQueryable(query).Where(t => t.d_branch_no == branch_no));
                        }
                        else if (branch_no == "" && d_branch_no != "")
                        {
                            iQueryable = imVoucherNoPQueryable(query).Where(t => t.branch_no == d_branch_no).Union(imVoucherNoIQueryable(query).Where(t => t.branch_no == d_branch_no));
                        }
                        else
                        {
                            // Without GarritixInOut, the fallback is the current branch, not the
                            // granted list.
                            iQueryable = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo).Union(imVoucherNoIQueryable(query).Where(t => t.d_branch_no == curBranchNo));
                        }
                    }

                }
            }
            else if (tradeType == "1" && _sysSet.GetSystemValByVarId("jmzb_query_noapprove", "0",true) == "1")
            {//是非0000分支机构，查询协议单据要看审核状态
                iQueryable = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo).Union(imVoucherNoIQueryable(query, curBranchNo));
            }
            else
            {
                // Every other branch sees only rows whose d_branch_no equals its own number in
                // both sources.
                iQueryable = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo).Union(imVoucherNoIQueryable(query).Where(t => t.d_branch_no == curBranchNo));
            }

            if (orderBy != null)
            {
                if (asc)
                {
                    iQueryable = iQueryable.OrderBy(orderBy);
                }
                else
                {
                    iQueryable = iQueryable.OrderByDescending(orderBy);
                }
            }
            else
            {
                // Without an explicit key, the newest work_date comes first.
                iQueryable = iQueryable.OrderByDescending(e => new { work_date = e.work_date });
            }

            // The query runs here, so every step after this works on the in-memory list.
            var ret_list = iQueryable.ToList();
            // The sort key and direction are passed on, so this call can replace the database
            // order.
            ret_list = this.SortSheetNoListDY(ret_list, sort, asc);

            // in_sheet_day is read as a count of days. With "30", only rows whose work_date is
            // strictly after today minus 30 days remain. Empty or missing keeps every row, and
            // text that is not a number makes int.Parse throw.
            var day = sysSetSrv.GetSystemValByVarId("in_sheet_day", null, true);
            if (!string.IsNullOrEmpty(day))
            {
                var date = DateTime.Today.AddDays(-int.Parse(day));
                ret_list = ret_list.Where(e => e.work_date > date).ToList();
            }

            return ret_list;
        }
    }
}
