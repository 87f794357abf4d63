/*
 * Builds a filtered, paged list of sheet numbers from the sheet master table, and names which
 * master columns an approval updates. QuerySheetNoList collects predicates in a list, starting
 * with sheet type and optional number text, then branch scope, then approval state. Branch scope
 * compares the first four characters of branch_no with either the login branch or a granted branch
 * list from OperGrantService. The predicates, paging values and total count pass to
 * Repository.Query, and the rows are converted to DTOs.
 */
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
    using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Infrastructure.Repositories;

    public partial class CHAppService
    {
        /// <summary>
        /// Each selector names one master column (approve_flag, confirm_man, work_date) for the
        /// approve path to work on.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, dynamic>>> GetMasterApproveProperties()
        {
            var propertys = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, dynamic>>>();
            propertys.Add(e => e.approve_flag);
            propertys.Add(e => e.confirm_man);
            propertys.Add(e => e.work_date);
            return propertys;
        }

        /// <summary>
        /// Query_2010年12月22日 特殊申请调用返回单据NO
        /// </summary>
        /// <param name="sheetType">单据类型</param>
        /// <param name="loginBranchNo">当前登录门店号</param>
        /// <param name="query">查询参数</param>
        /// <param name="pageIndex">页数</param>
        /// <param name="pageSize">行数</param>
        /// <param name="total">总行数</param>
        /// <returns>返回单号集合</returns>
        public List<dynamic> QuerySheetNoList(string sheetType, string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            var predicates = new List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, bool>>>();
            // Every predicate in this list is combined by the repository, so a row must satisfy
            // all of them.
            predicates.Add(m => m.trans_no == sheetType);
            // A null or whitespace-only query adds no sheet-number filter.
            if (!string.IsNullOrWhiteSpace(query))
            {
                // Matches any sheet number containing the trimmed text, so " 123 " finds sheets
                // whose number contains "123".
                predicates.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            IDOSetting d = new DOSetting();
            // The setting is read on every call and only affects the "0000" branch when isArea is
            // false.
            bool garritixInOut = d.GarritixInOut();
            // Login branch "0000" sees sheets by area, or by its grant list when GarritixInOut is on;
            // otherwise only its own prefix.
            if (loginBranchNo == "0000")
            {
                if (isArea)
                {
                    IOperGrantService gs = new OperGrantService();
                    // The grant list is fetched for "0000" with the area arguments, and rows match
                    // when their four-character prefix is in it, e.g. branch_no "000102" gives
                    // "0001".
                    var branchNoList = gs.GetGrantBranch1(string.Empty, "0000", isArea, areaNo, "0").GrantBranchNoList();
                    predicates.Add(m => branchNoList.Contains(m.branch_no.Substring(0, 4)));
                }
                else
                {
                    if (garritixInOut == false)
                        predicates.Add(m => m.branch_no.Substring(0, 4) == loginBranchNo);
                    else
                    {
                        IOperGrantService gs = new OperGrantService();
                        var branchNoList = gs.GetGrantBranch1(string.Empty, "0000", isArea, areaNo, "0").GrantBranchNoList();
                        predicates.Add(m => branchNoList.Contains(m.branch_no.Substring(0, 4)));
                    }
                }
            }
            else
            {////取出非0000的
                if (tradeType == "1")
                {
                    IOperGrantService gs = new OperGrantService();
                    // With tradeType "1" a branch sees sheets of every branch it is granted, not
                    // just its own prefix.
                    var branchNoList = gs.GetGrantBranch1(string.Empty, loginBranchNo, isArea, areaNo, "0").GrantBranchNoList();
                    predicates.Add(m => branchNoList.Contains(m.branch_no.Substring(0, 4)));
                }
                else
                    predicates.Add(m => m.branch_no.Substring(0, 4) == loginBranchNo);
            }

            // Only unapproved sheets with audit_status "0" or "1" are returned.
            predicates.Add(m => (m.approve_flag == "0" && (m.audit_status == "1" || m.audit_status == "0")) && (m.trans_no == "DO"));
            // total comes from the repository query; the oper_date ordering runs on the rows
            // already returned, so it reorders that page only.
            var rtnSheetNo = Repository.Query(predicates, m => m.sheet_no, false, pageIndex, pageSize, out total).OrderByDescending(t => t.oper_date);
            var dtoQuerySheetNo = Convert2SheetNoDTO(rtnSheetNo);
            return dtoQuerySheetNo;
        }
    }
}
